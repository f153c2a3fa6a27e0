-- The database belnenix, its application user (Web.config's connection string) and every table.
-- Loaded by scripts/start.sh as MariaDB's root; it can be loaded again without losing rows.
CREATE DATABASE IF NOT EXISTS belnenix CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE USER IF NOT EXISTS 'belnenix'@'localhost' IDENTIFIED BY 'belnenix';
CREATE USER IF NOT EXISTS 'belnenix'@'127.0.0.1' IDENTIFIED BY 'belnenix';
GRANT ALL PRIVILEGES ON belnenix.* TO 'belnenix'@'localhost';
GRANT ALL PRIVILEGES ON belnenix.* TO 'belnenix'@'127.0.0.1';
USE belnenix;

CREATE TABLE IF NOT EXISTS tb_log (
    log_idx INT AUTO_INCREMENT PRIMARY KEY,
    result_code INT NOT NULL,
    result_msg TEXT,
    error_msg TEXT,
    site VARCHAR(20),
    log_type VARCHAR(20),
    page VARCHAR(200),
    form TEXT,
    query TEXT,
    ip VARCHAR(50),
    reg_date DATETIME NOT NULL DEFAULT NOW()
);

CREATE TABLE IF NOT EXISTS tb_app_version (
    os_type VARCHAR(10) PRIMARY KEY,
    app_version VARCHAR(20) NOT NULL,
    force_update_yn CHAR(1) NOT NULL DEFAULT 'N'
);

-- u_status: 1 member, 0 temp user (one per device), -3 left or on hold, -1 deleted for good, -5 stopped.
-- pwd holds SHA2-256 of the password; coin is the balance.
CREATE TABLE IF NOT EXISTS tb_user (
    u_idx INT AUTO_INCREMENT PRIMARY KEY,
    u_status INT NOT NULL,
    phone VARCHAR(20),
    pwd CHAR(64),
    pwd_fail_count INT NOT NULL DEFAULT 0,
    email VARCHAR(100),
    sex VARCHAR(10),
    birth_year VARCHAR(4),
    birth_month VARCHAR(2),
    birth_day VARCHAR(2),
    addr VARCHAR(200),
    device_id VARCHAR(200),
    app_id VARCHAR(500),
    os_type VARCHAR(10),
    coin INT NOT NULL DEFAULT 0,
    is_notice CHAR(1) NOT NULL DEFAULT 'Y',
    is_push CHAR(1) NOT NULL DEFAULT 'Y',
    is_auto_exchange_coin CHAR(1) NOT NULL DEFAULT 'N',
    is_auto_checkin CHAR(1) NOT NULL DEFAULT 'Y',
    reg_date DATETIME NOT NULL DEFAULT NOW(),
    delete_date DATETIME,
    KEY (phone),
    KEY (device_id)
);

-- auth_type: 1 join, 2 login, 3 leave, 4 rejoin, 5 password.
CREATE TABLE IF NOT EXISTS tb_auth (
    auth_idx INT AUTO_INCREMENT PRIMARY KEY,
    auth_type INT NOT NULL,
    phone VARCHAR(20) NOT NULL,
    auth_num VARCHAR(10) NOT NULL,
    check_yn CHAR(1) NOT NULL DEFAULT 'N',
    reg_date DATETIME NOT NULL DEFAULT NOW()
);

-- Codes sent today and wrong codes entered, per phone; block_end_date ends a block.
CREATE TABLE IF NOT EXISTS tb_auth_phone (
    phone VARCHAR(20) PRIMARY KEY,
    send_date DATE NOT NULL,
    send_count INT NOT NULL DEFAULT 0,
    fail_count INT NOT NULL DEFAULT 0,
    block_end_date DATETIME
);

-- A shop and its beacon; each full hour of a visit is a level worth coin_per_level coins.
CREATE TABLE IF NOT EXISTS tb_shop (
    shop_idx INT AUTO_INCREMENT PRIMARY KEY,
    shop_name VARCHAR(100) NOT NULL,
    beacon_uuid VARCHAR(36) NOT NULL,
    major INT NOT NULL,
    minor INT NOT NULL,
    coin_per_level INT NOT NULL,
    UNIQUE KEY (beacon_uuid, major, minor)
);

-- A visit, open while check_out_date is NULL; exchange_coin: its coins moved to the balance so far.
CREATE TABLE IF NOT EXISTS tb_check (
    check_idx INT AUTO_INCREMENT PRIMARY KEY,
    u_idx INT NOT NULL,
    shop_idx INT NOT NULL,
    certkey CHAR(32) NOT NULL,
    check_ip VARCHAR(50),
    la VARCHAR(30),
    lo VARCHAR(30),
    gps_enable VARCHAR(10),
    check_in_date DATETIME NOT NULL DEFAULT NOW(),
    deposit_check_datetime DATETIME,
    exchange_coin INT NOT NULL DEFAULT 0,
    exchange_datetime DATETIME,
    check_out_date DATETIME,
    KEY (certkey)
);

CREATE TABLE IF NOT EXISTS tb_hist_min (
    hist_idx INT AUTO_INCREMENT PRIMARY KEY,
    u_idx INT NOT NULL,
    shop_idx INT NOT NULL,
    shop_name VARCHAR(100),
    use_min INT NOT NULL,
    check_in_date DATETIME,
    check_out_date DATETIME,
    del_yn CHAR(1) NOT NULL DEFAULT 'N',
    reg_date DATETIME NOT NULL DEFAULT NOW(),
    KEY (u_idx)
);

-- coin: plus for coins earned at a shop (hist_type 'checkin'), minus for a donation ('donation').
CREATE TABLE IF NOT EXISTS tb_hist_coin (
    hist_idx INT AUTO_INCREMENT PRIMARY KEY,
    u_idx INT NOT NULL,
    coin INT NOT NULL,
    hist_type VARCHAR(20) NOT NULL,
    memo VARCHAR(200),
    del_yn CHAR(1) NOT NULL DEFAULT 'N',
    reg_date DATETIME NOT NULL DEFAULT NOW(),
    KEY (u_idx)
);

CREATE TABLE IF NOT EXISTS tb_hist_coupon (
    hist_idx INT AUTO_INCREMENT PRIMARY KEY,
    u_idx INT NOT NULL,
    coupon_name VARCHAR(200) NOT NULL,
    coupon_code VARCHAR(50),
    del_yn CHAR(1) NOT NULL DEFAULT 'N',
    reg_date DATETIME NOT NULL DEFAULT NOW(),
    KEY (u_idx)
);

CREATE TABLE IF NOT EXISTS tb_donation (
    d_idx INT AUTO_INCREMENT PRIMARY KEY,
    title VARCHAR(200) NOT NULL,
    content TEXT,
    goal_coin INT NOT NULL,
    sum_coin INT NOT NULL DEFAULT 0,
    start_date DATE,
    end_date DATE,
    reg_date DATETIME NOT NULL DEFAULT NOW()
);

CREATE TABLE IF NOT EXISTS tb_donation_hist (
    dh_idx INT AUTO_INCREMENT PRIMARY KEY,
    d_idx INT NOT NULL,
    u_idx INT NOT NULL,
    coin INT NOT NULL,
    reg_date DATETIME NOT NULL DEFAULT NOW(),
    KEY (d_idx),
    KEY (u_idx)
);

-- A user as the app reads it: no password, dates as text.
CREATE OR REPLACE VIEW vw_userinfo AS
SELECT u_idx, u_status, phone, email, sex, birth_year, birth_month, birth_day, addr, device_id, app_id, os_type, coin,
       is_notice, is_push, is_auto_exchange_coin, is_auto_checkin,
       DATE_FORMAT(reg_date, '%Y-%m-%d %H:%i:%s') AS reg_date, DATE_FORMAT(delete_date, '%Y-%m-%d %H:%i:%s') AS delete_date
FROM tb_user;
