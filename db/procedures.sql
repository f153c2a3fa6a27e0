-- Every Usp_Web_* procedure that the DAC classes call, each under its DAC method's name.
-- Result codes (o_result) are EnumMgr.ErrorCode's: 1 Success, -1 Failure, -3 InvalidParameters, -20 AlreadyJoin,
-- -21 NotRegistered, -22 PasswordError, -23 AuthNumberError, -24 MemberBlock.
-- Rules:
-- * A phone gets at most 10 codes a day and may enter 5 wrong codes; past either it is blocked for a day (block_end_date).
-- * Passwords are stored as SHA2-256; a temp password is 8 random hex characters, returned once for the mail.
-- * A visit's level is its full hours; each level earns the shop's coin_per_level coins, deposited until exchanged.
-- * Lists show 10 rows a page, page 1 first, newest first, with the total page count.
-- * History deletes take a comma-separated list of the user's rows; any other row refuses the whole list.
USE belnenix;
DELIMITER $$

DROP PROCEDURE IF EXISTS Usp_Web_Log_insert $$
CREATE PROCEDURE Usp_Web_Log_insert(IN p_result_code INT, IN p_result_msg TEXT, IN p_error_msg TEXT, IN p_site VARCHAR(20), IN p_log_type VARCHAR(20),
    IN p_page VARCHAR(200), IN p_form TEXT, IN p_query TEXT, IN p_ip VARCHAR(50))
BEGIN
    INSERT INTO tb_log (result_code, result_msg, error_msg, site, log_type, page, form, query, ip)
    VALUES (p_result_code, p_result_msg, p_error_msg, p_site, p_log_type, p_page, p_form, p_query, p_ip);
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Get_AppVersionCheck $$
CREATE PROCEDURE Usp_Web_Get_AppVersionCheck(IN p_os_type VARCHAR(10))
BEGIN
    SELECT os_type, app_version, force_update_yn FROM tb_app_version WHERE os_type = p_os_type;
END $$

-- ---------------------------------------------------------------- SMS codes

DROP PROCEDURE IF EXISTS Usp_Web_Set_Auth_Insert $$
CREATE PROCEDURE Usp_Web_Set_Auth_Insert(IN p_auth_type INT, IN p_auth_phone VARCHAR(20), IN p_auth_num VARCHAR(10),
    OUT o_auth_idx INT, OUT o_auth_count INT, OUT o_end_date VARCHAR(19), OUT o_result INT)
BEGIN
    DECLARE v_send_date DATE;
    DECLARE v_block DATETIME;
    SET o_auth_idx = 0, o_end_date = '';
    INSERT IGNORE INTO tb_auth_phone (phone, send_date) VALUES (p_auth_phone, CURDATE());
    SELECT send_date, send_count, block_end_date INTO v_send_date, o_auth_count, v_block FROM tb_auth_phone WHERE phone = p_auth_phone;
    IF v_send_date < CURDATE() THEN
        SET o_auth_count = 0;
    END IF;
    SET o_auth_count = o_auth_count + 1;
    IF o_auth_count > 10 AND (v_block IS NULL OR v_block <= NOW()) THEN
        SET v_block = NOW() + INTERVAL 1 DAY;
    END IF;
    UPDATE tb_auth_phone SET send_date = CURDATE(), send_count = o_auth_count, block_end_date = v_block WHERE phone = p_auth_phone;
    IF v_block > NOW() THEN
        SET o_end_date = DATE_FORMAT(v_block, '%Y-%m-%d %H:%i:%s'), o_result = -24;
    ELSE
        INSERT INTO tb_auth (auth_type, phone, auth_num) VALUES (p_auth_type, p_auth_phone, p_auth_num);
        SET o_auth_idx = LAST_INSERT_ID(), o_result = 1;
    END IF;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Set_Auth_CheckProcess $$
CREATE PROCEDURE Usp_Web_Set_Auth_CheckProcess(IN p_auth_idx INT, IN p_auth_type INT, IN p_auth_phone VARCHAR(20), IN p_auth_num VARCHAR(10),
    OUT o_auth_count INT, OUT o_end_date VARCHAR(19), OUT o_result INT)
BEGIN
    DECLARE v_block DATETIME;
    SET o_end_date = '';
    SELECT fail_count, block_end_date INTO o_auth_count, v_block FROM tb_auth_phone WHERE phone = p_auth_phone;
    IF v_block > NOW() THEN
        SET o_end_date = DATE_FORMAT(v_block, '%Y-%m-%d %H:%i:%s'), o_result = -24;
    ELSEIF EXISTS (SELECT 1 FROM tb_auth WHERE auth_idx = p_auth_idx AND auth_type = p_auth_type AND phone = p_auth_phone AND auth_num = p_auth_num) THEN
        UPDATE tb_auth SET check_yn = 'Y' WHERE auth_idx = p_auth_idx;
        UPDATE tb_auth_phone SET fail_count = 0 WHERE phone = p_auth_phone;
        SET o_auth_count = 0, o_result = 1;
    ELSE
        SET o_auth_count = IFNULL(o_auth_count, 0) + 1, o_result = -23;
        IF o_auth_count >= 5 THEN
            SET v_block = NOW() + INTERVAL 1 DAY, o_end_date = DATE_FORMAT(v_block, '%Y-%m-%d %H:%i:%s'), o_result = -24;
        END IF;
        UPDATE tb_auth_phone SET fail_count = o_auth_count, block_end_date = v_block WHERE phone = p_auth_phone;
    END IF;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Get_Auth_Check $$
CREATE PROCEDURE Usp_Web_Get_Auth_Check(IN p_auth_idx INT, IN p_auth_phone VARCHAR(20), IN p_auth_num VARCHAR(10), OUT o_result INT)
BEGIN
    SET o_result = EXISTS (SELECT 1 FROM tb_auth WHERE auth_idx = p_auth_idx AND phone = p_auth_phone AND auth_num = p_auth_num AND check_yn = 'Y');
END $$

-- ---------------------------------------------------------------- users

DROP PROCEDURE IF EXISTS Usp_Web_Get_Userinfo_By_phone $$
CREATE PROCEDURE Usp_Web_Get_Userinfo_By_phone(IN p_phone VARCHAR(20))
BEGIN
    SELECT * FROM vw_userinfo WHERE phone = p_phone AND u_status <> -1 ORDER BY u_idx DESC LIMIT 1;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Get_Userinfo_By_idx $$
CREATE PROCEDURE Usp_Web_Get_Userinfo_By_idx(IN p_u_idx INT, IN p_phone VARCHAR(20))
BEGIN
    SELECT * FROM vw_userinfo WHERE u_idx = p_u_idx AND (IFNULL(p_phone, '') = '' OR phone = p_phone);
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Set_Userinfo_Insert $$
CREATE PROCEDURE Usp_Web_Set_Userinfo_Insert(IN p_pwd VARCHAR(100), IN p_phone VARCHAR(20), IN p_birth_year VARCHAR(4), IN p_birth_month VARCHAR(2),
    IN p_birth_day VARCHAR(2), IN p_email VARCHAR(100), IN p_sex VARCHAR(10), IN p_addr VARCHAR(200), IN p_device_id VARCHAR(200), IN p_app_id VARCHAR(500),
    IN p_os_type VARCHAR(10), OUT o_u_idx INT, OUT o_result INT)
BEGIN
    SET o_u_idx = 0;
    IF EXISTS (SELECT 1 FROM tb_user WHERE phone = p_phone AND u_status <> -1) THEN
        SET o_result = -20;
    ELSE
        INSERT INTO tb_user (u_status, phone, pwd, birth_year, birth_month, birth_day, email, sex, addr, device_id, app_id, os_type)
        VALUES (1, p_phone, SHA2(p_pwd, 256), p_birth_year, p_birth_month, p_birth_day, p_email, p_sex, p_addr, p_device_id, p_app_id, p_os_type);
        SET o_u_idx = LAST_INSERT_ID(), o_result = 1;
    END IF;
END $$

-- The member of p_phone with the password p_pwd: -21 without such a member, -22 for a wrong password (counted in pwd_fail_count).
DROP PROCEDURE IF EXISTS Usp_Sub_Member_Password_Check $$
CREATE PROCEDURE Usp_Sub_Member_Password_Check(IN p_phone VARCHAR(20), IN p_pwd VARCHAR(100), OUT o_u_idx INT, OUT o_result INT)
BEGIN
    DECLARE v_pwd CHAR(64);
    SET o_u_idx = NULL;
    SELECT u_idx, pwd INTO o_u_idx, v_pwd FROM tb_user WHERE phone = p_phone AND u_status = 1 LIMIT 1;
    IF o_u_idx IS NULL THEN
        SET o_u_idx = 0, o_result = -21;
    ELSEIF v_pwd <> SHA2(p_pwd, 256) OR p_pwd IS NULL THEN
        UPDATE tb_user SET pwd_fail_count = pwd_fail_count + 1 WHERE u_idx = o_u_idx;
        SET o_u_idx = 0, o_result = -22;
    ELSE
        SET o_result = 1;
    END IF;
END $$

-- After a login: the device, app id and os of the member, and its phone when p_new_phone is given (-20 when another user has it).
DROP PROCEDURE IF EXISTS Usp_Sub_Member_Device_Update $$
CREATE PROCEDURE Usp_Sub_Member_Device_Update(IN p_u_idx INT, IN p_new_phone VARCHAR(20), IN p_device_id VARCHAR(200), IN p_app_id VARCHAR(500),
    IN p_os_type VARCHAR(10), OUT o_result INT)
BEGIN
    IF IFNULL(p_new_phone, '') <> '' AND EXISTS (SELECT 1 FROM tb_user WHERE phone = p_new_phone AND u_status <> -1 AND u_idx <> p_u_idx) THEN
        SET o_result = -20;
    ELSE
        UPDATE tb_user SET phone = IF(IFNULL(p_new_phone, '') = '', phone, p_new_phone), device_id = p_device_id, app_id = p_app_id,
            os_type = p_os_type, pwd_fail_count = 0
        WHERE u_idx = p_u_idx;
        SET o_result = 1;
    END IF;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Set_Userinfo_Login $$
CREATE PROCEDURE Usp_Web_Set_Userinfo_Login(IN p_pwd VARCHAR(100), IN p_phone VARCHAR(20), IN p_new_phone VARCHAR(20), IN p_device_id VARCHAR(200),
    IN p_app_id VARCHAR(500), IN p_os_type VARCHAR(10), OUT o_u_idx INT, OUT o_result INT)
BEGIN
    CALL Usp_Sub_Member_Password_Check(p_phone, p_pwd, o_u_idx, o_result);
    IF o_result = 1 THEN
        CALL Usp_Sub_Member_Device_Update(o_u_idx, p_new_phone, p_device_id, p_app_id, p_os_type, o_result);
    END IF;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Set_Userinfo_Tempuser_Insert $$
CREATE PROCEDURE Usp_Web_Set_Userinfo_Tempuser_Insert(IN p_device_id VARCHAR(200), IN p_app_id VARCHAR(500), IN p_os_type VARCHAR(10),
    OUT o_u_idx INT, OUT o_result INT)
BEGIN
    SET o_u_idx = NULL;
    SELECT u_idx INTO o_u_idx FROM tb_user WHERE device_id = p_device_id AND u_status = 0 LIMIT 1;
    IF IFNULL(p_device_id, '') = '' THEN
        SET o_u_idx = 0, o_result = -3;
    ELSEIF o_u_idx IS NULL THEN
        INSERT INTO tb_user (u_status, device_id, app_id, os_type) VALUES (0, p_device_id, p_app_id, p_os_type);
        SET o_u_idx = LAST_INSERT_ID(), o_result = 1;
    ELSE
        SET o_result = 1;
    END IF;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Set_Userinfo_Tempuser_Join $$
CREATE PROCEDURE Usp_Web_Set_Userinfo_Tempuser_Join(IN p_u_idx INT, IN p_pwd VARCHAR(100), IN p_phone VARCHAR(20), IN p_birth_year VARCHAR(4),
    IN p_birth_month VARCHAR(2), IN p_birth_day VARCHAR(2), IN p_email VARCHAR(100), IN p_sex VARCHAR(10), IN p_addr VARCHAR(200),
    IN p_device_id VARCHAR(200), IN p_app_id VARCHAR(500), IN p_os_type VARCHAR(10), OUT o_result INT)
BEGIN
    IF NOT EXISTS (SELECT 1 FROM tb_user WHERE u_idx = p_u_idx AND u_status = 0) THEN
        SET o_result = -21;
    ELSEIF EXISTS (SELECT 1 FROM tb_user WHERE phone = p_phone AND u_status <> -1) THEN
        SET o_result = -20;
    ELSE
        UPDATE tb_user SET u_status = 1, phone = p_phone, pwd = SHA2(p_pwd, 256), birth_year = p_birth_year, birth_month = p_birth_month,
            birth_day = p_birth_day, email = p_email, sex = p_sex, addr = p_addr, device_id = p_device_id, app_id = p_app_id, os_type = p_os_type
        WHERE u_idx = p_u_idx;
        SET o_result = 1;
    END IF;
END $$

-- The temp user's coins and history move to the member of p_phone, who takes over the device; the temp user is deleted for good.
DROP PROCEDURE IF EXISTS Usp_Web_Set_Userinfo_Tempuser_Transfer $$
CREATE PROCEDURE Usp_Web_Set_Userinfo_Tempuser_Transfer(IN p_temp_u_idx INT, IN p_pwd VARCHAR(100), IN p_phone VARCHAR(20), IN p_new_phone VARCHAR(20),
    IN p_device_id VARCHAR(200), IN p_app_id VARCHAR(500), IN p_os_type VARCHAR(10), OUT o_u_idx INT, OUT o_result INT)
BEGIN
    DECLARE v_coin INT;
    SELECT coin INTO v_coin FROM tb_user WHERE u_idx = p_temp_u_idx AND u_status = 0;
    CALL Usp_Sub_Member_Password_Check(p_phone, p_pwd, o_u_idx, o_result);
    IF o_result = 1 AND v_coin IS NULL THEN
        SET o_u_idx = 0, o_result = -21;
    END IF;
    IF o_result = 1 THEN
        START TRANSACTION;
        CALL Usp_Sub_Member_Device_Update(o_u_idx, p_new_phone, p_device_id, p_app_id, p_os_type, o_result);
        IF o_result = 1 THEN
            UPDATE tb_user SET coin = coin + v_coin WHERE u_idx = o_u_idx;
            UPDATE tb_user SET u_status = -1, coin = 0, device_id = NULL, delete_date = NOW() WHERE u_idx = p_temp_u_idx;
            UPDATE tb_check SET u_idx = o_u_idx WHERE u_idx = p_temp_u_idx;
            UPDATE tb_hist_min SET u_idx = o_u_idx WHERE u_idx = p_temp_u_idx;
            UPDATE tb_hist_coin SET u_idx = o_u_idx WHERE u_idx = p_temp_u_idx;
            UPDATE tb_hist_coupon SET u_idx = o_u_idx WHERE u_idx = p_temp_u_idx;
            UPDATE tb_donation_hist SET u_idx = o_u_idx WHERE u_idx = p_temp_u_idx;
        END IF;
        COMMIT;
    END IF;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Set_Userinfo_Hold $$
CREATE PROCEDURE Usp_Web_Set_Userinfo_Hold(IN p_phone VARCHAR(20), OUT o_result INT)
BEGIN
    UPDATE tb_user SET u_status = -3 WHERE phone = p_phone AND u_status = 1;
    SET o_result = IF(ROW_COUNT() > 0, 1, -21);
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Set_Userinfo_TempPassword_update $$
CREATE PROCEDURE Usp_Web_Set_Userinfo_TempPassword_update(IN p_auth_idx INT, IN p_auth_phone VARCHAR(20), IN p_auth_num VARCHAR(10),
    OUT o_temp_pwd VARCHAR(8), OUT o_result INT)
BEGIN
    SET o_temp_pwd = '';
    IF NOT EXISTS (SELECT 1 FROM tb_auth WHERE auth_idx = p_auth_idx AND auth_type = 5 AND phone = p_auth_phone AND auth_num = p_auth_num AND check_yn = 'Y') THEN
        SET o_result = -23;
    ELSE
        SET o_temp_pwd = LOWER(HEX(RANDOM_BYTES(4)));
        UPDATE tb_user SET pwd = SHA2(o_temp_pwd, 256), pwd_fail_count = 0 WHERE phone = p_auth_phone AND u_status = 1;
        IF ROW_COUNT() > 0 THEN
            SET o_result = 1;
        ELSE
            SET o_temp_pwd = '', o_result = -21;
        END IF;
    END IF;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Set_Appid_update $$
CREATE PROCEDURE Usp_Web_Set_Appid_update(IN p_u_idx INT, IN p_app_id VARCHAR(500), OUT o_result INT)
BEGIN
    IF EXISTS (SELECT 1 FROM tb_user WHERE u_idx = p_u_idx AND u_status IN (0, 1)) THEN
        UPDATE tb_user SET app_id = p_app_id WHERE u_idx = p_u_idx;
        SET o_result = 1;
    ELSE
        SET o_result = -21;
    END IF;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Set_Userinfo_Password_update $$
CREATE PROCEDURE Usp_Web_Set_Userinfo_Password_update(IN p_u_idx INT, IN p_pwd VARCHAR(100), IN p_new_pwd VARCHAR(100), OUT o_result INT)
BEGIN
    DECLARE v_u_idx INT;
    CALL Usp_Sub_Member_Password_Check((SELECT phone FROM tb_user WHERE u_idx = p_u_idx), p_pwd, v_u_idx, o_result);
    IF o_result = 1 THEN
        UPDATE tb_user SET pwd = SHA2(p_new_pwd, 256), pwd_fail_count = 0 WHERE u_idx = p_u_idx;
    END IF;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Set_Userinfo_update $$
CREATE PROCEDURE Usp_Web_Set_Userinfo_update(IN p_u_idx INT, IN p_sex VARCHAR(10), IN p_birth_year VARCHAR(4), IN p_birth_month VARCHAR(2),
    IN p_birth_day VARCHAR(2), IN p_addr VARCHAR(200), OUT o_result INT)
BEGIN
    IF EXISTS (SELECT 1 FROM tb_user WHERE u_idx = p_u_idx AND u_status = 1) THEN
        UPDATE tb_user SET sex = p_sex, birth_year = p_birth_year, birth_month = p_birth_month, birth_day = p_birth_day, addr = p_addr WHERE u_idx = p_u_idx;
        SET o_result = 1;
    ELSE
        SET o_result = -21;
    END IF;
END $$

-- A member who leaves is kept 30 days (u_status -3) before deletion.
DROP PROCEDURE IF EXISTS Usp_Web_Set_User_Leave $$
CREATE PROCEDURE Usp_Web_Set_User_Leave(IN p_u_idx INT, IN p_pwd VARCHAR(100), OUT o_delete_date VARCHAR(19), OUT o_result INT)
BEGIN
    DECLARE v_u_idx INT;
    SET o_delete_date = '';
    CALL Usp_Sub_Member_Password_Check((SELECT phone FROM tb_user WHERE u_idx = p_u_idx), p_pwd, v_u_idx, o_result);
    IF o_result = 1 THEN
        UPDATE tb_user SET u_status = -3, delete_date = NOW() + INTERVAL 30 DAY WHERE u_idx = p_u_idx;
        SELECT DATE_FORMAT(delete_date, '%Y-%m-%d %H:%i:%s') INTO o_delete_date FROM tb_user WHERE u_idx = p_u_idx;
    END IF;
END $$

-- ---------------------------------------------------------------- settings

DROP PROCEDURE IF EXISTS Usp_Web_Set_User_Config_Update $$
CREATE PROCEDURE Usp_Web_Set_User_Config_Update(IN p_u_idx INT, IN p_is_notice CHAR(1), IN p_is_push CHAR(1), IN p_is_auto_exchange_coin CHAR(1),
    IN p_is_auto_checkin CHAR(1), OUT o_result INT)
BEGIN
    IF EXISTS (SELECT 1 FROM tb_user WHERE u_idx = p_u_idx AND u_status IN (0, 1)) THEN
        UPDATE tb_user SET is_notice = IFNULL(NULLIF(p_is_notice, ''), is_notice), is_push = IFNULL(NULLIF(p_is_push, ''), is_push),
            is_auto_exchange_coin = IFNULL(NULLIF(p_is_auto_exchange_coin, ''), is_auto_exchange_coin),
            is_auto_checkin = IFNULL(NULLIF(p_is_auto_checkin, ''), is_auto_checkin)
        WHERE u_idx = p_u_idx;
        SET o_result = 1;
    ELSE
        SET o_result = -21;
    END IF;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Set_CoinAutoExchange_Update $$
CREATE PROCEDURE Usp_Web_Set_CoinAutoExchange_Update(IN p_u_idx INT, IN p_coin_auto_exchange CHAR(1), OUT o_result INT)
BEGIN
    CALL Usp_Web_Set_User_Config_Update(p_u_idx, '', '', p_coin_auto_exchange, '', o_result);
END $$

-- ---------------------------------------------------------------- beacon visits

DROP PROCEDURE IF EXISTS Usp_Web_Set_Check_Insert $$
CREATE PROCEDURE Usp_Web_Set_Check_Insert(IN p_u_idx INT, IN p_beacon_uuid VARCHAR(36), IN p_major INT, IN p_minor INT, IN p_check_ip VARCHAR(50),
    IN p_la VARCHAR(30), IN p_lo VARCHAR(30), IN p_gps_enable VARCHAR(10),
    OUT o_shop_idx INT, OUT o_now_date VARCHAR(19), OUT o_certkey VARCHAR(32), OUT o_shop_name VARCHAR(100), OUT o_result INT)
BEGIN
    SET o_shop_idx = NULL, o_now_date = DATE_FORMAT(NOW(), '%Y-%m-%d %H:%i:%s'), o_certkey = '', o_shop_name = '';
    SELECT shop_idx, shop_name INTO o_shop_idx, o_shop_name FROM tb_shop WHERE beacon_uuid = p_beacon_uuid AND major = p_major AND minor = p_minor;
    IF NOT EXISTS (SELECT 1 FROM tb_user WHERE u_idx = p_u_idx AND u_status IN (0, 1)) THEN
        SET o_shop_idx = 0, o_result = -21;
    ELSEIF o_shop_idx IS NULL THEN
        SET o_shop_idx = 0, o_result = -3;
    ELSE
        SET o_certkey = LOWER(HEX(RANDOM_BYTES(16)));
        INSERT INTO tb_check (u_idx, shop_idx, certkey, check_ip, la, lo, gps_enable, check_in_date)
        VALUES (p_u_idx, o_shop_idx, o_certkey, p_check_ip, p_la, p_lo, p_gps_enable, o_now_date);
        SET o_result = 1;
    END IF;
END $$

-- The open visit of p_certkey for p_u_idx now: its totals, and its deposit moved to the balance when p_exchange_yn is 'Y'.
-- o_check_idx is 0 where there is no such visit.
DROP PROCEDURE IF EXISTS Usp_Sub_Check_Visit $$
CREATE PROCEDURE Usp_Sub_Check_Visit(IN p_u_idx INT, IN p_certkey VARCHAR(32), IN p_exchange_yn CHAR(1), OUT o_check_idx INT,
    OUT o_shop_idx INT, OUT o_shop_name VARCHAR(100), OUT o_check_level INT, OUT o_deposit_coin INT, OUT o_get_mintcoin INT,
    OUT o_deposit_check_datetime VARCHAR(19), OUT o_use_hour INT, OUT o_exchange_coin INT)
BEGIN
    DECLARE v_exchanged INT;
    SET o_check_idx = NULL, o_shop_name = '', o_check_level = 0, o_deposit_coin = 0, o_get_mintcoin = 0, o_use_hour = 0, o_exchange_coin = 0,
        o_deposit_check_datetime = DATE_FORMAT(NOW(), '%Y-%m-%d %H:%i:%s');
    START TRANSACTION;
    SELECT c.check_idx, c.shop_idx, s.shop_name, TIMESTAMPDIFF(HOUR, c.check_in_date, NOW()), s.coin_per_level, c.exchange_coin
    INTO o_check_idx, o_shop_idx, o_shop_name, o_use_hour, o_get_mintcoin, v_exchanged
    FROM tb_check c JOIN tb_shop s ON s.shop_idx = c.shop_idx
    WHERE c.certkey = p_certkey AND c.u_idx = p_u_idx AND c.check_out_date IS NULL FOR UPDATE;
    IF o_check_idx IS NULL THEN
        SET o_check_idx = 0, o_shop_idx = 0;
    ELSE
        SET o_check_level = o_use_hour, o_get_mintcoin = o_use_hour * o_get_mintcoin, o_deposit_coin = o_get_mintcoin - v_exchanged;
        IF p_exchange_yn = 'Y' AND o_deposit_coin > 0 THEN
            SET o_exchange_coin = o_deposit_coin, o_deposit_coin = 0;
            UPDATE tb_user SET coin = coin + o_exchange_coin WHERE u_idx = p_u_idx;
            UPDATE tb_check SET exchange_coin = exchange_coin + o_exchange_coin, exchange_datetime = NOW() WHERE check_idx = o_check_idx;
        END IF;
        UPDATE tb_check SET deposit_check_datetime = NOW() WHERE check_idx = o_check_idx;
    END IF;
    COMMIT;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Set_Check_Update $$
CREATE PROCEDURE Usp_Web_Set_Check_Update(IN p_u_idx INT, IN p_beacon_uuid VARCHAR(36), IN p_major INT, IN p_minor INT, IN p_check_ip VARCHAR(50),
    IN p_check_certkey VARCHAR(32), IN p_la VARCHAR(30), IN p_lo VARCHAR(30), IN p_gps_enable VARCHAR(10), IN p_exchange_yn CHAR(1),
    OUT o_shop_idx INT, OUT o_shop_name VARCHAR(100), OUT o_check_level INT, OUT o_deposit_coin INT, OUT o_get_mintcoin INT,
    OUT o_deposit_check_datetime VARCHAR(19), OUT o_use_hour INT, OUT o_exchange_coin INT, OUT o_exchange_datetime VARCHAR(19),
    OUT o_error VARCHAR(100), OUT o_result INT)
BEGIN
    DECLARE v_check_idx INT;
    CALL Usp_Sub_Check_Visit(p_u_idx, p_check_certkey, p_exchange_yn, v_check_idx, o_shop_idx, o_shop_name, o_check_level, o_deposit_coin,
        o_get_mintcoin, o_deposit_check_datetime, o_use_hour, o_exchange_coin);
    SET o_exchange_datetime = IF(o_exchange_coin > 0, o_deposit_check_datetime, ''), o_error = '', o_result = 1;
    IF v_check_idx = 0 THEN
        SET o_error = 'no open visit for this check_certkey', o_result = -3;
    END IF;
END $$

-- Closing a visit writes its time history and its coin history (the coins it moved to the balance); o_log_hist_idx names both rows.
DROP PROCEDURE IF EXISTS Usp_Web_Set_Check_Out $$
CREATE PROCEDURE Usp_Web_Set_Check_Out(IN p_u_idx INT, IN p_beacon_uuid VARCHAR(36), IN p_major INT, IN p_minor INT, IN p_check_ip VARCHAR(50),
    IN p_check_certkey VARCHAR(32), IN p_la VARCHAR(30), IN p_lo VARCHAR(30), IN p_gps_enable VARCHAR(10), IN p_exchange_yn CHAR(1),
    OUT o_shop_idx INT, OUT o_shop_name VARCHAR(100), OUT o_check_level INT, OUT o_deposit_coin INT, OUT o_get_mintcoin INT,
    OUT o_deposit_check_datetime VARCHAR(19), OUT o_use_hour INT, OUT o_log_hist_idx VARCHAR(30), OUT o_result INT)
BEGIN
    DECLARE v_check_idx INT;
    DECLARE v_exchange_coin INT;
    SET o_log_hist_idx = '';
    CALL Usp_Sub_Check_Visit(p_u_idx, p_check_certkey, p_exchange_yn, v_check_idx, o_shop_idx, o_shop_name, o_check_level, o_deposit_coin,
        o_get_mintcoin, o_deposit_check_datetime, o_use_hour, v_exchange_coin);
    IF v_check_idx = 0 THEN
        SET o_result = -3;
    ELSE
        UPDATE tb_check SET check_out_date = NOW() WHERE check_idx = v_check_idx;
        INSERT INTO tb_hist_min (u_idx, shop_idx, shop_name, use_min, check_in_date, check_out_date)
        SELECT u_idx, shop_idx, o_shop_name, TIMESTAMPDIFF(MINUTE, check_in_date, check_out_date), check_in_date, check_out_date
        FROM tb_check WHERE check_idx = v_check_idx;
        SET o_log_hist_idx = LAST_INSERT_ID();
        INSERT INTO tb_hist_coin (u_idx, coin, hist_type, memo)
        SELECT u_idx, exchange_coin, 'checkin', o_shop_name FROM tb_check WHERE check_idx = v_check_idx;
        SET o_log_hist_idx = CONCAT(o_log_hist_idx, ',', LAST_INSERT_ID()), o_result = 1;
    END IF;
END $$

-- ---------------------------------------------------------------- donations

DROP PROCEDURE IF EXISTS Usp_Web_Get_Donation_list $$
CREATE PROCEDURE Usp_Web_Get_Donation_list(IN p_page INT, OUT o_totalpage INT)
BEGIN
    DECLARE v_offset INT DEFAULT (GREATEST(p_page, 1) - 1) * 10;
    SELECT CEIL(COUNT(*) / 10) INTO o_totalpage FROM tb_donation;
    SELECT d_idx, title, goal_coin, sum_coin, DATE_FORMAT(start_date, '%Y-%m-%d') AS start_date, DATE_FORMAT(end_date, '%Y-%m-%d') AS end_date
    FROM tb_donation ORDER BY d_idx DESC LIMIT 10 OFFSET v_offset;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Get_Donation_detail $$
CREATE PROCEDURE Usp_Web_Get_Donation_detail(IN p_d_idx INT)
BEGIN
    SELECT d_idx, title, content, goal_coin, sum_coin, DATE_FORMAT(start_date, '%Y-%m-%d') AS start_date, DATE_FORMAT(end_date, '%Y-%m-%d') AS end_date,
        (SELECT COUNT(DISTINCT u_idx) FROM tb_donation_hist h WHERE h.d_idx = d.d_idx) AS donor_count
    FROM tb_donation d WHERE d_idx = p_d_idx;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Get_Donation_History $$
CREATE PROCEDURE Usp_Web_Get_Donation_History(IN p_d_idx INT, IN p_page INT, OUT o_totalpage INT)
BEGIN
    DECLARE v_offset INT DEFAULT (GREATEST(p_page, 1) - 1) * 10;
    SELECT CEIL(COUNT(*) / 10) INTO o_totalpage FROM tb_donation_hist WHERE d_idx = p_d_idx;
    SELECT h.dh_idx, h.u_idx, CONCAT(LEFT(u.phone, 3), '****', RIGHT(u.phone, 4)) AS phone, h.coin, DATE_FORMAT(h.reg_date, '%Y-%m-%d %H:%i:%s') AS reg_date
    FROM tb_donation_hist h LEFT JOIN tb_user u ON u.u_idx = h.u_idx
    WHERE h.d_idx = p_d_idx ORDER BY h.dh_idx DESC LIMIT 10 OFFSET v_offset;
END $$

-- Refuses (-1) a coin count that is not above 0 or is more than the balance; -3 for an unknown user or campaign.
DROP PROCEDURE IF EXISTS Usp_Web_Set_Donation_Use $$
CREATE PROCEDURE Usp_Web_Set_Donation_Use(IN p_u_idx INT, IN p_d_idx INT, IN p_coin INT, OUT o_result INT)
BEGIN
    DECLARE v_balance INT;
    DECLARE v_title VARCHAR(200);
    START TRANSACTION;
    SELECT coin INTO v_balance FROM tb_user WHERE u_idx = p_u_idx AND u_status IN (0, 1) FOR UPDATE;
    SELECT title INTO v_title FROM tb_donation WHERE d_idx = p_d_idx FOR UPDATE;
    IF v_balance IS NULL OR v_title IS NULL THEN
        SET o_result = -3;
    ELSEIF p_coin <= 0 OR p_coin > v_balance THEN
        SET o_result = -1;
    ELSE
        UPDATE tb_user SET coin = coin - p_coin WHERE u_idx = p_u_idx;
        UPDATE tb_donation SET sum_coin = sum_coin + p_coin WHERE d_idx = p_d_idx;
        INSERT INTO tb_donation_hist (d_idx, u_idx, coin) VALUES (p_d_idx, p_u_idx, p_coin);
        INSERT INTO tb_hist_coin (u_idx, coin, hist_type, memo) VALUES (p_u_idx, -p_coin, 'donation', v_title);
        SET o_result = 1;
    END IF;
    COMMIT;
END $$

-- ---------------------------------------------------------------- history

DROP PROCEDURE IF EXISTS Usp_Web_Get_History_min_List $$
CREATE PROCEDURE Usp_Web_Get_History_min_List(IN p_u_idx INT, IN p_page INT, OUT o_totalpage INT)
BEGIN
    DECLARE v_offset INT DEFAULT (GREATEST(p_page, 1) - 1) * 10;
    SELECT CEIL(COUNT(*) / 10) INTO o_totalpage FROM tb_hist_min WHERE u_idx = p_u_idx AND del_yn = 'N';
    SELECT hist_idx, shop_idx, shop_name, use_min, DATE_FORMAT(check_in_date, '%Y-%m-%d %H:%i:%s') AS check_in_date,
        DATE_FORMAT(check_out_date, '%Y-%m-%d %H:%i:%s') AS check_out_date
    FROM tb_hist_min WHERE u_idx = p_u_idx AND del_yn = 'N' ORDER BY hist_idx DESC LIMIT 10 OFFSET v_offset;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Get_History_Coin_List $$
CREATE PROCEDURE Usp_Web_Get_History_Coin_List(IN p_u_idx INT, IN p_page INT, OUT o_totalpage INT)
BEGIN
    DECLARE v_offset INT DEFAULT (GREATEST(p_page, 1) - 1) * 10;
    SELECT CEIL(COUNT(*) / 10) INTO o_totalpage FROM tb_hist_coin WHERE u_idx = p_u_idx AND del_yn = 'N';
    SELECT hist_idx, coin, hist_type, memo, DATE_FORMAT(reg_date, '%Y-%m-%d %H:%i:%s') AS reg_date
    FROM tb_hist_coin WHERE u_idx = p_u_idx AND del_yn = 'N' ORDER BY hist_idx DESC LIMIT 10 OFFSET v_offset;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Get_History_Coupon_List $$
CREATE PROCEDURE Usp_Web_Get_History_Coupon_List(IN p_u_idx INT, IN p_page INT, OUT o_totalpage INT)
BEGIN
    DECLARE v_offset INT DEFAULT (GREATEST(p_page, 1) - 1) * 10;
    SELECT CEIL(COUNT(*) / 10) INTO o_totalpage FROM tb_hist_coupon WHERE u_idx = p_u_idx AND del_yn = 'N';
    SELECT hist_idx, coupon_name, coupon_code, DATE_FORMAT(reg_date, '%Y-%m-%d %H:%i:%s') AS reg_date
    FROM tb_hist_coupon WHERE u_idx = p_u_idx AND del_yn = 'N' ORDER BY hist_idx DESC LIMIT 10 OFFSET v_offset;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Get_History_Donation_List $$
CREATE PROCEDURE Usp_Web_Get_History_Donation_List(IN p_u_idx INT, IN p_page INT, OUT o_totalpage INT, OUT o_sumcoin INT)
BEGIN
    DECLARE v_offset INT DEFAULT (GREATEST(p_page, 1) - 1) * 10;
    SELECT CEIL(COUNT(*) / 10), IFNULL(SUM(coin), 0) INTO o_totalpage, o_sumcoin FROM tb_donation_hist WHERE u_idx = p_u_idx;
    SELECT h.dh_idx, h.d_idx, d.title, h.coin, DATE_FORMAT(h.reg_date, '%Y-%m-%d %H:%i:%s') AS reg_date
    FROM tb_donation_hist h JOIN tb_donation d ON d.d_idx = h.d_idx
    WHERE h.u_idx = p_u_idx ORDER BY h.dh_idx DESC LIMIT 10 OFFSET v_offset;
END $$

-- Marks the listed rows of p_table deleted when every one of them is an undeleted row of p_u_idx (1), else changes nothing (-3).
DROP PROCEDURE IF EXISTS Usp_Sub_History_Delete $$
CREATE PROCEDURE Usp_Sub_History_Delete(IN p_table VARCHAR(30), IN p_u_idx INT, IN p_history_idx VARCHAR(2000), OUT o_result INT)
BEGIN
    DECLARE v_list VARCHAR(2000) DEFAULT REPLACE(IFNULL(p_history_idx, ''), ' ', '');
    SET @history_found = 0;
    EXECUTE IMMEDIATE CONCAT('SELECT COUNT(*) INTO @history_found FROM ', p_table, ' WHERE u_idx = ? AND del_yn = ''N'' AND FIND_IN_SET(hist_idx, ?)')
        USING p_u_idx, v_list;
    IF v_list = '' OR @history_found <> LENGTH(v_list) - LENGTH(REPLACE(v_list, ',', '')) + 1 THEN
        SET o_result = -3;
    ELSE
        EXECUTE IMMEDIATE CONCAT('UPDATE ', p_table, ' SET del_yn = ''Y'' WHERE u_idx = ? AND FIND_IN_SET(hist_idx, ?)') USING p_u_idx, v_list;
        SET o_result = 1;
    END IF;
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Set_History_Coupon_Delete $$
CREATE PROCEDURE Usp_Web_Set_History_Coupon_Delete(IN p_u_idx INT, IN p_history_idx VARCHAR(2000), OUT o_result INT)
BEGIN
    CALL Usp_Sub_History_Delete('tb_hist_coupon', p_u_idx, p_history_idx, o_result);
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Set_History_Min_Delete $$
CREATE PROCEDURE Usp_Web_Set_History_Min_Delete(IN p_u_idx INT, IN p_history_idx VARCHAR(2000), OUT o_result INT)
BEGIN
    CALL Usp_Sub_History_Delete('tb_hist_min', p_u_idx, p_history_idx, o_result);
END $$

DROP PROCEDURE IF EXISTS Usp_Web_Set_History_Coin_Delete $$
CREATE PROCEDURE Usp_Web_Set_History_Coin_Delete(IN p_u_idx INT, IN p_history_idx VARCHAR(2000), OUT o_result INT)
BEGIN
    CALL Usp_Sub_History_Delete('tb_hist_coin', p_u_idx, p_history_idx, o_result);
END $$

DELIMITER ;
