-- The database that the CMS and the HealthCheck share (avm600system.db3 on SQLite, or a MySQL/MariaDB database).
-- One file for both: SQLite reads /*! ... */ as a comment, MySQL runs what it holds.
--   SQLite:  sqlite3 avm600system.db3 < avm600system.sql
--   MySQL:   mysql -u root cms < avm600system.sql

CREATE TABLE system_config (
    custom_ver INTEGER NOT NULL DEFAULT 0,
    maxDevicesInRecord INTEGER NOT NULL DEFAULT 64,
    video_mode INTEGER NOT NULL DEFAULT 0,
    is_media_server INTEGER NOT NULL DEFAULT 0,
    is_software_decoding INTEGER NOT NULL DEFAULT 0,
    validate_date VARCHAR(32),
    vendor_url VARCHAR(255) DEFAULT 'http://www.vendor.example'
);

CREATE TABLE cms_logo (
    logo LONGBLOB,
    name VARCHAR(255),
    ad_url VARCHAR(255),
    ad LONGBLOB,
    color VARCHAR(32)
);

CREATE TABLE privilege_device_group (
    device_group_id INTEGER PRIMARY KEY /*!40101 AUTO_INCREMENT */,
    device_group_name VARCHAR(255),
    device_group_info VARCHAR(255),
    device_group_path VARCHAR(255),
    best_quality VARCHAR(64),
    is_PTZ INTEGER NOT NULL DEFAULT 0,
    is_joystick INTEGER NOT NULL DEFAULT 0,
    is_Zoom INTEGER NOT NULL DEFAULT 0,
    is_SmartZoom INTEGER NOT NULL DEFAULT 0,
    is_DVR INTEGER NOT NULL DEFAULT 0,
    is_NVR INTEGER NOT NULL DEFAULT 0,
    is_CameraStorage INTEGER NOT NULL DEFAULT 0,
    is_megapixel INTEGER NOT NULL DEFAULT 0,
    DVR_channels INTEGER NOT NULL DEFAULT 0,
    need_alarm INTEGER NOT NULL DEFAULT 0,
    need_motion INTEGER NOT NULL DEFAULT 0,
    trigger_info_path VARCHAR(255) DEFAULT 'live/mpeg4',
    pre_alarm_path VARCHAR(255) DEFAULT 'live/h264',
    normal_live_path VARCHAR(255) DEFAULT 'live/mpeg4',
    ocx_format VARCHAR(32) DEFAULT 'MPEG4',
    high_fr VARCHAR(32) DEFAULT '30',
    middle_fr VARCHAR(32) DEFAULT '15',
    remote_fr VARCHAR(32) DEFAULT '5',
    high_maxbr VARCHAR(32) DEFAULT '4096',
    middle_maxbr VARCHAR(32) DEFAULT '2048',
    remote_maxbr VARCHAR(32) DEFAULT '512',
    remote_high_fr VARCHAR(32) DEFAULT '15',
    remote_middle_fr VARCHAR(32) DEFAULT '10',
    remote_remote_fr VARCHAR(32) DEFAULT '5',
    remote_high_maxbr VARCHAR(32) DEFAULT '2048',
    remote_middle_maxbr VARCHAR(32) DEFAULT '1024',
    remote_remote_maxbr VARCHAR(32) DEFAULT '256'
);

CREATE TABLE privilege_device (
    device_id INTEGER PRIMARY KEY /*!40101 AUTO_INCREMENT */,
    device_name VARCHAR(255),
    device_group_id INTEGER,
    device_channels INTEGER NOT NULL DEFAULT 1,
    health_check INTEGER NOT NULL DEFAULT 1,
    device_info VARCHAR(255),
    device_status VARCHAR(32),
    device_x VARCHAR(32) DEFAULT '0',
    device_y VARCHAR(32) DEFAULT '0',
    device_angle VARCHAR(32),
    device_path VARCHAR(255) DEFAULT '0',
    device_args VARCHAR(255) DEFAULT '',
    is_multicast INTEGER NOT NULL DEFAULT 0,
    status VARCHAR(32) DEFAULT 'Unknown',
    is_allinone INTEGER NOT NULL DEFAULT 0,
    support_push INTEGER NOT NULL DEFAULT 0,
    sd_card INTEGER NOT NULL DEFAULT 0,
    record_enabled INTEGER NOT NULL DEFAULT 0,
    dvrch_group_id INTEGER NOT NULL DEFAULT 0,
    is_osdmenu INTEGER NOT NULL DEFAULT 0,
    ptz_id INTEGER NOT NULL DEFAULT 0,
    mapping_ch_id INTEGER NOT NULL DEFAULT -1,
    is_live INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE avmediaserver (
    DeviceId INTEGER PRIMARY KEY,
    SourceIp VARCHAR(255),
    SourcePort INTEGER,
    SourceUserId VARCHAR(255),
    SourceUserPw VARCHAR(255),
    SourceCh VARCHAR(32),
    StreamingIp VARCHAR(255),
    StreamingPort INTEGER,
    UnicastPort INTEGER,
    StreamingState VARCHAR(32) DEFAULT 'TCP',
    ScaledStreamingState VARCHAR(32),
    StreamingURL VARCHAR(255),
    SourceMRL VARCHAR(255),
    ScaledSourceCh VARCHAR(255),
    TriggerInfoCh VARCHAR(255),
    FlagEnabled INTEGER NOT NULL DEFAULT 1,
    multicastIp_record VARCHAR(255) DEFAULT '0',
    multicastPort_record VARCHAR(32) DEFAULT '0',
    multicastIp_pc VARCHAR(255) DEFAULT '0',
    multicastPort_pc VARCHAR(32) DEFAULT '0',
    multicastIp_mobile VARCHAR(255) DEFAULT '0',
    multicastPort_mobile VARCHAR(32) DEFAULT '0'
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

-- The CMS: devices and their models, users and permissions, layouts, groups, maps, recording, events, settings

CREATE TABLE privilege_device_additional (
    device_id INTEGER PRIMARY KEY,
    live_framerate VARCHAR(32),
    live_format VARCHAR(32),
    live_resolution VARCHAR(32),
    live_event_resolution VARCHAR(32),
    record_resolution VARCHAR(32),
    event_resolution VARCHAR(32),
    device_mac VARCHAR(64),
    recording_id VARCHAR(32),
    schedule_id VARCHAR(32),
    event_id VARCHAR(32),
    trigger_motion VARCHAR(32),
    trigger_alarm VARCHAR(32),
    trigger_duration VARCHAR(32),
    trigger_sensitivity VARCHAR(32),
    alarm_in VARCHAR(32),
    alarm_out VARCHAR(32),
    high_fr VARCHAR(32),
    middle_fr VARCHAR(32),
    remote_fr VARCHAR(32),
    high_maxbr VARCHAR(32),
    middle_maxbr VARCHAR(32),
    remote_maxbr VARCHAR(32)
);

-- An NVR's channel as a camera of its own (its port: the NVR's port + channel)
CREATE TABLE privilege_device_camera_direct (
    DeviceId INTEGER PRIMARY KEY,
    device_group_id INTEGER,
    live_format VARCHAR(32),
    SourceIp VARCHAR(255),
    SourcePort INTEGER,
    SourceUserId VARCHAR(255),
    SourceUserPw VARCHAR(255),
    device_name VARCHAR(255),
    device_rtsp VARCHAR(255),
    ClientIp VARCHAR(255),
    ClientPort VARCHAR(32)
);

CREATE TABLE privilege_device_relationship (
    device_id_grouper INTEGER,
    device_id_member INTEGER,
    priority INTEGER
);

CREATE TABLE unsupported_devices (
    model_name VARCHAR(255)
);

CREATE TABLE ez_device (
    device_id INTEGER PRIMARY KEY,
    uuid VARCHAR(255),
    status VARCHAR(255),
    device_name VARCHAR(255),
    username VARCHAR(255),
    password VARCHAR(255),
    url VARCHAR(255),
    port VARCHAR(32),
    mac_address VARCHAR(64),
    webserver_id VARCHAR(255),
    audio_channel VARCHAR(32),
    quality VARCHAR(32),
    resolution VARCHAR(32),
    device_type VARCHAR(64),
    global_address VARCHAR(255),
    buddy_can_connect VARCHAR(32),
    buddy_count VARCHAR(32),
    connect_time_each VARCHAR(32),
    buddy_can_connect_single VARCHAR(32),
    login_account_group VARCHAR(255),
    is_online INTEGER NOT NULL DEFAULT 0,
    root_username VARCHAR(255),
    root_password VARCHAR(255)
);

-- Streams of the media server (proxy)
CREATE TABLE proxy_server (
    `Key` INTEGER PRIMARY KEY,
    DeviceID INTEGER,
    Proxy_IP VARCHAR(255),
    Proxy_Port VARCHAR(32),
    Proxy_Account VARCHAR(255),
    Proxy_Password VARCHAR(255)
);

CREATE TABLE proxy_stream (
    ServerKey INTEGER,
    Proxy_Suffix VARCHAR(255),
    Suffix_Source VARCHAR(255),
    Resolution_level INTEGER
);

CREATE TABLE io_controllers_ports (
    device_id INTEGER
);

CREATE TABLE iomapping (
    source_device_id INTEGER,
    target_device_id INTEGER
);

CREATE TABLE nvr_camera_mapping (
    device_id INTEGER
);

CREATE TABLE ptz_occupied (
    device_id INTEGER,
    user_id INTEGER,
    processor_id VARCHAR(255),
    info VARCHAR(255)
);

-- User groups: allowed modules ("all" or "log,addDevice,deviceWeb,addMember,changePassword") and camera
-- permissions (live, playback, backup, record)
CREATE TABLE privilege_group (
    group_id INTEGER PRIMARY KEY,
    group_name VARCHAR(255),
    group_level INTEGER NOT NULL DEFAULT 1,
    group_special_handle INTEGER NOT NULL DEFAULT 0,
    group_allowed_module VARCHAR(255),
    camera_permissions VARCHAR(8)
);

CREATE TABLE privilege_controller_user (
    user_controller_id INTEGER PRIMARY KEY /*!40101 AUTO_INCREMENT */,
    clerk_card_id VARCHAR(255),
    user_nickname VARCHAR(255),
    user_password VARCHAR(255),
    user_group_id INTEGER,
    user_special_handle INTEGER NOT NULL DEFAULT 0,
    is_windows_account INTEGER NOT NULL DEFAULT 0,
    loginprompt INTEGER NOT NULL DEFAULT 0,
    showtutorial INTEGER NOT NULL DEFAULT 1,
    auto_login INTEGER NOT NULL DEFAULT 0,
    emap_pos VARCHAR(255) DEFAULT '',
    layout_pos VARCHAR(255) DEFAULT '',
    sequence_pos VARCHAR(255) DEFAULT '',
    group_pos VARCHAR(255) DEFAULT '',
    playback_pos VARCHAR(255) DEFAULT '',
    pan_speed INTEGER NOT NULL DEFAULT 32,
    tilt_speed INTEGER NOT NULL DEFAULT 32,
    ez_username VARCHAR(255) DEFAULT '',
    ez_password VARCHAR(255) DEFAULT ''
);

CREATE TABLE privilege_user_device_permission (
    userId INTEGER,
    deviceId INTEGER,
    live INTEGER NOT NULL DEFAULT 1,
    playback INTEGER NOT NULL DEFAULT 1,
    backup INTEGER NOT NULL DEFAULT 1,
    record INTEGER NOT NULL DEFAULT 1
);

-- A user's settings: multi-display placement (content), last live layout, language
CREATE TABLE display_config (
    user_id INTEGER PRIMARY KEY,
    content VARCHAR(255) DEFAULT '',
    sequence_id INTEGER,
    matrix_layout_id INTEGER,
    matrix_sequence_id INTEGER,
    language_vms VARCHAR(64) DEFAULT 'English'
);

CREATE TABLE nvr_setting (
    user_id INTEGER
);

-- Live layouts: layout 0 lists all the user's devices in live, every other layout one device id a position ("0": empty)
CREATE TABLE device_live (
    layout_id INTEGER,
    user_id INTEGER,
    device_ids TEXT,
    PRIMARY KEY (layout_id, user_id)
);

CREATE TABLE device_group (
    group_id INTEGER PRIMARY KEY /*!40101 AUTO_INCREMENT */,
    group_name VARCHAR(255),
    device_ids TEXT,
    user_group_id INTEGER NOT NULL DEFAULT 0,
    group_layout INTEGER NOT NULL DEFAULT 0
);

-- Custom live layouts (set up by the layout tool) and their blocks
CREATE TABLE custom_layout (
    layout_id INTEGER,
    user_id INTEGER,
    screen_id INTEGER NOT NULL DEFAULT 0,
    channels INTEGER NOT NULL DEFAULT 0,
    is_embedded INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE custom_layout_block (
    layout_id INTEGER,
    block_id INTEGER,
    block_info VARCHAR(255)
);

-- E-maps: buildings, floors (with their image), areas, the devices on them, maps and event monitor in live
CREATE TABLE privilege_building (
    building_id INTEGER PRIMARY KEY /*!40101 AUTO_INCREMENT */,
    building_name VARCHAR(255)
);

CREATE TABLE privilege_floor (
    floor_id INTEGER PRIMARY KEY /*!40101 AUTO_INCREMENT */,
    floor_name VARCHAR(255),
    floor_underground INTEGER NOT NULL DEFAULT 0,
    building_id INTEGER,
    floor_image LONGBLOB
);

CREATE TABLE privilege_area (
    area_id INTEGER PRIMARY KEY /*!40101 AUTO_INCREMENT */,
    area_name VARCHAR(255),
    area_path TEXT,
    floor_id INTEGER
);

CREATE TABLE privilege_device_area_mapping (
    device_id INTEGER,
    area_id INTEGER
);

CREATE TABLE emap_live (
    user_id INTEGER,
    map_id INTEGER,
    map_pos INTEGER,
    live_pos INTEGER
);

CREATE TABLE event_live (
    user_id INTEGER,
    live_pos INTEGER
);

-- Recording: the record server's address, default folders, streams and partitions
CREATE TABLE record_remote (
    ip VARCHAR(255),
    port VARCHAR(32)
);

CREATE TABLE av_recording_info (
    recording_path VARCHAR(255),
    snapshot_path VARCHAR(255) DEFAULT ''
);

CREATE TABLE record_info (
    device_id INTEGER PRIMARY KEY,
    output_dir VARCHAR(255),
    snapshot LONGTEXT,
    stream_id INTEGER,
    scaled_stream_id INTEGER,
    profiles TEXT
);

CREATE TABLE record_stream (
    stream_id INTEGER PRIMARY KEY /*!40101 AUTO_INCREMENT */,
    stream_url VARCHAR(255),
    is_recording INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE record_partition (
    `partition` VARCHAR(255) PRIMARY KEY,
    is_overwrite INTEGER NOT NULL DEFAULT 0
);

-- Events that the record server received from the devices, and the sound each device's events play
CREATE TABLE event_log (
    event_id INTEGER PRIMARY KEY /*!40101 AUTO_INCREMENT */,
    device_id INTEGER,
    event_name VARCHAR(255),
    event_time DATETIME,
    snapshot_path VARCHAR(255) DEFAULT '',
    is_new INTEGER NOT NULL DEFAULT 1
);

CREATE TABLE event_sound (
    device_id INTEGER PRIMARY KEY,
    sound_name VARCHAR(255)
);

-- The other CMS clients that want a device's events pushed
CREATE TABLE cms_client (
    client_ip VARCHAR(255),
    device_id INTEGER
);

-- What the CMS shares with the programs it starts: the device chosen, 1 while the record settings are open, and the
-- playback program's status (0 while it starts up, the CMS waiting for it)
CREATE TABLE selections (
    deviceid INTEGER,
    recsettingstat INTEGER NOT NULL DEFAULT 0,
    playbackstatus INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE languages (
    language_id INTEGER PRIMARY KEY /*!40101 AUTO_INCREMENT */,
    language_name VARCHAR(64)
);

CREATE TABLE plugins (
    plugin_name VARCHAR(8) PRIMARY KEY,
    is_installed INTEGER NOT NULL DEFAULT 0
);

-- A fresh install: the models the code names, the user groups, the default administrator (admin/admin) with his
-- settings and empty layouts, the record server on this machine and C:\Record\ (CHAR(92): a backslash in both databases)
INSERT INTO privilege_device_group (device_group_id, device_group_name, device_group_info) VALUES
    (9, 'IP Camera', 'IP Camera'), (10, 'ACTi', 'ACTi'), (11, 'PTZ_DEVICE', 'PTZ');
INSERT INTO privilege_device_group (device_group_id, device_group_name, device_group_info, is_PTZ, is_Zoom) VALUES (12, 'AVT Series', 'AVT Series', 1, 1);
UPDATE privilege_device_group SET is_PTZ = 1, is_joystick = 1 WHERE device_group_id = 11;
INSERT INTO privilege_group (group_id, group_name, group_level, group_special_handle, group_allowed_module, camera_permissions) VALUES
    (1, 'User', 1, 0, 'log', '1000'),
    (2, 'Power User', 2, 0, 'log,addDevice,deviceWeb,changePassword', '1110'),
    (3, 'Manager', 3, 0, 'log,addDevice,deviceWeb,addMember,changePassword', '1111'),
    (4, 'Administrator', 4, 1, 'all', '1111');
INSERT INTO privilege_controller_user (user_controller_id, clerk_card_id, user_nickname, user_password, user_group_id, user_special_handle) VALUES
    (1, 'admin', 'Administrator', 'admin', 4, 1);
INSERT INTO display_config (user_id, content, sequence_id, matrix_layout_id, matrix_sequence_id, language_vms) VALUES (1, '', 2, 9, 10, 'English');
INSERT INTO device_live (layout_id, user_id, device_ids) VALUES (0, 1, ''), (1, 1, '0'), (4, 1, '0,0,0,0'), (6, 1, '0,0,0,0,0,0'),
    (8, 1, '0,0,0,0,0,0,0,0'), (9, 1, '0,0,0,0,0,0,0,0,0'), (12, 1, '0,0,0,0,0,0,0,0,0,0,0,0'), (13, 1, '0,0,0,0,0,0,0,0,0,0,0,0,0'),
    (16, 1, '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0'), (20, 1, '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0'),
    (24, 1, '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0'), (25, 1, '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0'),
    (32, 1, '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0'),
    (36, 1, '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0'),
    (40, 1, '0,0,0,0'), (60, 1, '0,0,0,0,0,0'), (90, 1, '0,0,0,0,0,0,0,0,0'), (160, 1, '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0'),
    (240, 1, '0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0,0'), (48, 1, ''), (64, 1, '');
INSERT INTO record_remote (ip, port) VALUES ('127.0.0.1', '8088');
INSERT INTO av_recording_info (recording_path, snapshot_path) VALUES (REPLACE('C:|Record|', '|', CHAR(92)), '');
INSERT INTO selections (deviceid, recsettingstat) VALUES (0, 0);
INSERT INTO languages (language_name) VALUES ('English');
INSERT INTO plugins (plugin_name) VALUES ('AC'), ('BA'), ('FD'), ('FR'), ('IVS'), ('LPR'), ('M'), ('MS'), ('OV'), ('POS'), ('TL'), ('VF');
