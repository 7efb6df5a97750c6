-- The database that the CMS and the HealthCheck share (avm600system.db3 on SQLite, or a MySQL/MariaDB database).
-- One file for both: SQLite reads /*! ... */ as a comment, MySQL runs what it holds.
--   SQLite:  sqlite3 avm600system.db3 < avm600system.sql
--   MySQL:   mysql -u root cms < avm600system.sql

CREATE TABLE system_config (
    custom_ver INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE cms_logo (
    logo LONGBLOB,
    name VARCHAR(255),
    ad_url VARCHAR(255)
);

CREATE TABLE privilege_device_group (
    device_group_id INTEGER PRIMARY KEY /*!40101 AUTO_INCREMENT */
);

CREATE TABLE privilege_device (
    device_id INTEGER PRIMARY KEY /*!40101 AUTO_INCREMENT */,
    device_name VARCHAR(255),
    device_group_id INTEGER,
    device_channels INTEGER NOT NULL DEFAULT 1,
    health_check INTEGER NOT NULL DEFAULT 1
);

CREATE TABLE avmediaserver (
    DeviceId INTEGER PRIMARY KEY,
    SourceIp VARCHAR(255),
    SourcePort INTEGER,
    SourceUserId VARCHAR(255),
    SourceUserPw VARCHAR(255),
    SourceCh VARCHAR(32),
    is_NVR INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE io_controllers (
    device_id INTEGER PRIMARY KEY,
    ip_address VARCHAR(255),
    port INTEGER
);

-- What each NVR/DVR last pushed: comma-separated lists, one item per HDD, fan, power or channel
CREATE TABLE nvr_push_status (
    nvr_id INTEGER PRIMARY KEY,
    is_backup INTEGER NOT NULL DEFAULT 0,
    hdd_size VARCHAR(255),
    fan_num INTEGER,
    fan_start INTEGER,
    fan_status TEXT,
    power_num INTEGER,
    power_start INTEGER,
    power_status TEXT,
    hdd_num INTEGER,
    hdd_start INTEGER,
    hdd_status TEXT,
    ipc_info TEXT,
    channel_status TEXT,
    channel_recover TEXT,
    channel_sd TEXT,
    pir_motion TEXT,
    motion TEXT,
    alarm TEXT,
    update_time DATETIME
);

CREATE TABLE nvr_push_log (
    rowid INTEGER PRIMARY KEY /*!40101 AUTO_INCREMENT */,
    nvr_id INTEGER,
    nvr_name VARCHAR(255),
    nvr_ip VARCHAR(255),
    nvr_port INTEGER,
    nvr_status VARCHAR(255),
    ch_id INTEGER,
    ch_num INTEGER,
    ch_name VARCHAR(255),
    ch_status VARCHAR(255),
    status_time DATETIME
);

CREATE TABLE av_status_log (
    rowid INTEGER PRIMARY KEY /*!40101 AUTO_INCREMENT */,
    device_id INTEGER,
    mapping_ch_id INTEGER,
    device_name VARCHAR(255),
    user_name VARCHAR(255),
    event_type_id INTEGER,
    status_time DATETIME
);

-- A device's recordings as the HealthCheck last fetched them (XML)
CREATE TABLE searchrecord (
    DeviceID INTEGER PRIMARY KEY,
    RecordData LONGTEXT
);

INSERT INTO system_config (custom_ver) VALUES (0);
INSERT INTO cms_logo (name) VALUES ('MELBETRA');
