-- Seed data: app versions, shops with beacons, donation campaigns. INSERT IGNORE keeps a second load harmless.
USE belnenix;
INSERT IGNORE INTO tb_app_version (os_type, app_version, force_update_yn) VALUES
    ('android', '1.0.3', 'N'),
    ('ios', '1.0.2', 'N');
INSERT IGNORE INTO tb_shop (shop_idx, shop_name, beacon_uuid, major, minor, coin_per_level) VALUES
    (1, 'Cafe Gangnam', 'E2C56DB5-DFFB-48D2-B060-D0F5A71096E0', 1, 1, 10),
    (2, 'Cafe Hongdae', 'E2C56DB5-DFFB-48D2-B060-D0F5A71096E0', 1, 2, 10),
    (3, 'Study Room Sinchon', 'FDA50693-A4E2-4FB1-AFCF-C6EB07647825', 10, 7, 20);
INSERT IGNORE INTO tb_donation (d_idx, title, content, goal_coin, start_date, end_date) VALUES
    (1, 'Books for children', 'Every coin buys books for a village school library.', 100000, '2026-01-01', '2027-12-31'),
    (2, 'Winter coal', 'Coal briquettes for homes without heating.', 50000, '2026-01-01', '2027-12-31'),
    (3, 'Shelter animals', 'Food and care for animals in shelters.', 30000, '2026-01-01', '2027-12-31');
