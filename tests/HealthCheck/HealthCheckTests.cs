// The HealthCheck's jobs through its Controller, on a fresh SQLite database made from the schema file,
// and record data through the device library stand-in from a recorder stand-in on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HealthCheck;
using StandIns;
using Xunit;

/// <summary>
/// Each test calls TestDatabase.Create first, so it starts from the schema with no NVRs, events or
/// statuses.
/// </summary>
public class HealthCheckTests
{
    /// <summary>
    /// One fixed day, so log queries by date range see exactly the rows given times on it.
    /// </summary>
    const string Day = "2024-03-05";
    const string DayStart = Day + " 00:00:00", DayEnd = Day + " 23:59:59";

    /// <summary>
    /// The same text format the tables hold, in local time, as update_time is compared with now to
    /// tell push age.
    /// </summary>
    static string Ago(int seconds)
    {
        return DateTime.Now.AddSeconds(-seconds).ToString("yyyy-MM-dd HH:mm:ss");
    }

    /// <summary>
    /// One comma-separated value for each channel: List(3, "0") is "0,0,0".
    /// </summary>
    static string List(int chs, string value)
    {
        return string.Join(",", Enumerable.Repeat(value, chs));
    }

    // An NVR as the CMS keeps it: the recorder itself (DeviceId id, /ch0) and one device a channel (id+1, ...) on its
    // address, and what it last pushed; push overrides nvr_push_status's columns
    static void AddNvr(int id, string name, string ip, int chs, Dictionary<string, string> push = null, int port = 80, int healthCheckOff = -1)
    {
        // The push of a healthy NVR five seconds ago, with every channel at rest.
        var status = new Dictionary<string, string>
        {
            ["hdd_size"] = "2TB", ["hdd_status"] = "HDD1=OK", ["fan_status"] = "Fan1=OK", ["power_status"] = "Power1=OK",
            ["ipc_info"] = List(chs, "2M"), ["channel_status"] = List(chs, "0"), ["channel_recover"] = List(chs, "-1"),
            ["channel_sd"] = List(chs, "0"), ["pir_motion"] = List(chs, "0"), ["motion"] = List(chs, "0"),
            ["alarm"] = List(chs, "0"), ["update_time"] = Ago(5)
        };
        foreach (var pair in push ?? new Dictionary<string, string>())
            status[pair.Key] = pair.Value;

        // Several NVRs share group 100, so a repeat insert is ignored; the recorder row is in this
        // NVR group and its channels are in group 9.
        string sql = "INSERT OR IGNORE INTO privilege_device_group (device_group_id, device_group_name, is_NVR) VALUES (100, 'NVR', 1);";
        // ch runs to chs inclusive, so an NVR takes chs + 1 ids: AddNvr(1, ..., 4) uses ids 1 to
        // 5, and the tests space NVR ids ten apart to keep them from clashing.
        for (int ch = 0; ch <= chs; ch++)
        {
            sql += $"INSERT INTO avmediaserver (DeviceId, SourceIp, SourcePort, SourceUserId, SourceUserPw, SourceCh) VALUES ({id + ch}, '{ip}', {port}, 'admin', 'pw', '/ch{ch}');";
            // Only the channel equal to healthCheckOff has its health check off; the default -1
            // matches none.
            sql += $"INSERT INTO privilege_device (device_id, device_name, device_group_id, device_channels, health_check) VALUES ({id + ch}, '{(ch == 0 ? name : name + " cam" + ch)}', {(ch == 0 ? 100 : 9)}, {(ch == 0 ? chs : 1)}, {(ch == healthCheckOff ? 0 : 1)});";
        }
        // A null value goes in as SQL NULL, so a recorder that never pushed has no update time at
        // all.
        sql += $"INSERT INTO nvr_push_status (nvr_id, {string.Join(", ", status.Keys)}) VALUES ({id}, {string.Join(", ", status.Values.Select(v => v == null ? "NULL" : "'" + v + "'"))});";
        TestDatabase.Execute(sql);
    }

    static void AddEvent(int deviceId, int mapId, string name, string time)
    {
        // The event's name goes into user_name, which the log shows as the event name.
        TestDatabase.Execute($"INSERT INTO av_status_log (device_id, mapping_ch_id, device_name, user_name, event_type_id, status_time) VALUES ({deviceId}, {mapId}, 'cam{deviceId}', '{name}', 1, '{time}')");
    }

    static void AddStatus(int nvrId, int chNum, string nvrStatus, string chStatus, string time)
    {
        // ch_id is nvrId + chNum, the device id AddNvr gives that channel.
        TestDatabase.Execute($"INSERT INTO nvr_push_log (nvr_id, nvr_name, nvr_ip, nvr_port, nvr_status, ch_id, ch_num, ch_name, ch_status, status_time) VALUES ({nvrId}, 'NVR{nvrId}', '192.0.2.{nvrId}', 80, '{nvrStatus}', {nvrId + chNum}, {chNum}, 'cam{chNum}', '{chStatus}', '{time}')");
    }

    static Controller Board(string lang = "English", int page = 1, int limit = 40, string sortBy = "", string sortDir = "")
    {
        Controller con = new Controller();
        con.GetNvrPushStatus(lang, page, limit, sortBy, sortDir);
        return con;
    }

    #region Jobs

    // Start: on a fresh install the board and the two logs load, the user's name is read, and every text that the
    // windows read is in the English language file (a missing or doubled key stops the start)
    [Fact]
    public void StartsOnFreshInstall()
    {
        TestDatabase.Create();
        Controller con = new Controller();
        con.GetEventTriggerLog("0", DayStart, DayEnd, 1, 50, "English", false);
        con.GetNvrPushLog("0", DayStart, DayEnd, 1, 50, "English");
        con.GetNvrPushStatus("English", 1, 40, "", "");
        Assert.Empty(con.ListEvent);
        Assert.Empty(con.ListStatus);
        Assert.Empty(con.DictBlockData);
        // "Logged in as" the user given: the nickname, or the login name where there is none
        Assert.Equal("Administrator", con.GetUserName("1"));
        TestDatabase.Execute("UPDATE privilege_controller_user SET user_nickname = '' WHERE user_controller_id = 1");
        Assert.Equal("admin", con.GetUserName("1"));

        string[] lines = File.ReadAllLines(Path.Combine(TestDatabase.Folder, "Language_English.csv"));
        // Each line must split into exactly a key and a text, so a comma inside a text would break
        // it.
        Assert.All(lines, line => Assert.Equal(2, line.Split(',').Length));
        Assert.Equal(lines.Length, lines.Select(line => line.Split(',')[0]).Distinct().Count());
        TestDatabase.AssertLanguageFileHoldsTheKeysOf("002_HealthCheck");
    }

    // Status board: a block for each NVR with its HDD, power and fan status and a light a channel
    [Fact]
    public void BoardShowsEveryNvr()
    {
        TestDatabase.Create();
        AddNvr(1, "Lobby", "192.0.2.1", 4);
        AddNvr(10, "Yard", "192.0.2.2", 2, new Dictionary<string, string> { ["hdd_status"] = "HDD1=OK,HDD2=Fail", ["fan_status"] = "Fan1=Stop" });
        AddNvr(20, "Store", "192.0.2.3", 1, new Dictionary<string, string> { ["is_backup"] = "1" }, 8080);

        Controller con = Board();

        Assert.Equal(1, con.IBlockTotalPages);
        MainBlockData lobby = con.DictBlockData[1];
        Assert.Equal(("Lobby", "192.0.2.1", 80, "2TB"), (lobby.Name, lobby.Ip, lobby.Port, lobby.Hdd));
        Assert.Equal(("Normal", "Normal", "Normal", "Normal"), (lobby.Stat, lobby.HddStat, lobby.PwrStat, lobby.FanStat));
        // Channels are numbered from 1; the recorder's own /ch0 row is not a channel.
        Assert.Equal(new[] { 1, 2, 3, 4 }, lobby.ListChannel.Select(c => c.Ch));
        Assert.Equal("Lobby cam3", lobby.ListChannel[2].Name);
        // The pushed "2M" of ipc_info is shown as "2Mb" on a channel at rest.
        Assert.Equal("2Mb", lobby.ListChannel[2].Stat);
        Assert.Equal(SubBlockData.DictLight["statusLightGreen"], lobby.ListChannel[2].Light);

        MainBlockData yard = con.DictBlockData[10];
        // Only failed disks and stopped fans are listed, each with a trailing space, and any of
        // them turns the block to Error.
        Assert.Equal(("Error", "HDD2:Fail ", "Fan1:Stop ", "Normal"), (yard.Stat, yard.HddStat, yard.FanStat, yard.PwrStat));
        // is_backup makes the block Backup, and the port comes from the recorder's own row.
        Assert.Equal(("Backup", 8080), (con.DictBlockData[20].Stat, con.DictBlockData[20].Port));
    }

    // Record data: a device's recordings by channel and day, fetched from the device on refresh only
    [Fact]
    public void RecordDataByChannelAndDay()
    {
        TestDatabase.Create();
        using (Recorder recorder = new Recorder())
        {
            AddNvr(1, "Lobby", "127.0.0.1", 2, port: recorder.Port);
            DateTime day1 = new DateTime(2024, 3, 1), day3 = day1.AddDays(2);
            recorder.ListRecording.Add(new Recorder.Recording { Channel = 1, Begin = day1, End = day1.AddHours(12).AddMinutes(-1) });
            recorder.ListRecording.Add(new Recorder.Recording { Channel = 1, Begin = day1.AddHours(12), End = day1.AddSeconds(86399) });
            recorder.ListRecording.Add(new Recorder.Recording { Channel = 1, Begin = day3.AddHours(1), End = day3.AddHours(2) });
            recorder.ListRecording.Add(new Recorder.Recording { Channel = 1, Begin = day3.AddHours(5), End = day3.AddHours(6) });

            Controller con = new Controller();
            // Without refresh only what was fetched before is shown, but every channel is still a
            // key, with an empty list.
            Assert.Empty(con.FormatRecordData(1, false)[1]); // nothing fetched yet
            var data = con.FormatRecordData(1, true);

            Assert.Equal(new[] { 1, 2 }, data.Keys);
            Assert.Empty(data[2]);
            Assert.Equal(new[] { day1, day1.AddDays(1), day3 }, data[1].Keys);
            // The first piece ends at 11:59 and the second starts at 12:00; pieces a minute apart
            // are joined into one run.
            Assert.Equal(1, data[1][day1].Status);  // recorded all day: the two pieces a minute apart are one
            // A day between two recorded days is still a key, with status 0.
            Assert.Equal(0, data[1][day1.AddDays(1)].Status); // nothing recorded
            Assert.Equal(new[] { false, true, false, true, false }, data[1][day3].ListRecord.Select(r => r.IsRecord));
            // A gap starts a minute after one run ends and ends a minute before the next begins:
            // 02:01 to 04:59.
            Assert.Equal((day3.AddHours(2).AddMinutes(1), day3.AddHours(5).AddMinutes(-1)),
                (data[1][day3].ListRecord[2].Begin, data[1][day3].ListRecord[2].End));

            // A recording added on the device shows only after the next refresh.
            recorder.ListRecording.Add(new Recorder.Recording { Channel = 2, Begin = day3, End = day3.AddHours(1) });
            Assert.Empty(con.FormatRecordData(1, false)[2]);
            Assert.Single(con.FormatRecordData(1, true)[2]);
        }
    }

    // Event log: the trigger events of a date, newest first, of all NVRs or one; new ones join at the top
    [Fact]
    public void EventLogOfDate()
    {
        TestDatabase.Create();
        AddNvr(1, "Lobby", "192.0.2.1", 2);
        AddNvr(10, "Yard", "192.0.2.2", 1);
        AddEvent(2, 5, "Motion", Day + " 08:00:00");
        AddEvent(11, 7, "Alarm", Day + " 09:00:00");
        // A row without mapping_ch_id is not shown in the log.
        TestDatabase.Execute($"INSERT INTO av_status_log (device_id, device_name, user_name, status_time) VALUES (3, 'cam3', 'Unmapped', '{Day} 07:00:00')");

        Controller con = new Controller();
        con.GetEventTriggerLog("0", DayStart, DayEnd, 1, 50, "English", false);
        Assert.Equal(new[] { "Alarm", "Motion" }, con.ListEvent.Select(e => e.EventName));
        Event motion = con.ListEvent[1];
        // IP and port come from the NVR that device 2 belongs to, NVR 1.
        Assert.Equal((5, "cam2", "192.0.2.1", 80, Day + " 08:00:00"), (motion.MapId, motion.DeviceName, motion.Ip, motion.Port, motion.StatusTime));

        // "1" limits the log to NVR 1, so the event of Yard's device 11 is left out.
        con.GetEventTriggerLog("1", DayStart, DayEnd, 1, 50, "English", false);
        Assert.Equal(new[] { "Motion" }, con.ListEvent.Select(e => e.EventName));

        // The timer asks for what came after the newest shown
        int total = con.IEventTotalRecords;
        AddEvent(3, 6, "Motion", Day + " 11:00:00");
        // The newest shown time, on the same day, starts the query; new rows go in front and the
        // total grows by their count.
        con.GetNewTriggerEvents("1", Day + " " + con.ListEvent[0].StatusTime.Split(' ')[1], DayEnd, 20, "English", false);
        Assert.Equal(new[] { 6, 5 }, con.ListEvent.Select(e => e.MapId));
        Assert.Equal(total + 1, con.IEventTotalRecords);
    }

    // Health status log: the status changes of a date, of the NVR itself or a channel; new ones join at the top
    [Fact]
    public void HealthStatusLogOfDate()
    {
        TestDatabase.Create();
        AddStatus(1, 0, "Offline", "", Day + " 08:00:00");
        AddStatus(1, 2, "Normal", "Vloss", Day + " 09:00:00");

        Controller con = new Controller();
        con.GetNvrPushLog("0", DayStart, DayEnd, 1, 50, "English");
        // A row of channel 0 is the NVR itself, shown as "NVR" with "-" for the name; "Vloss" is
        // shown as "VLOSS".
        Assert.Equal(new[] { ("VLOSS", "2", "cam2"), ("Offline", "NVR", "-") }, con.ListStatus.Select(s => (s.HealthStatus, s.Ch, s.DeviceName)));
        Status vloss = con.ListStatus[0];
        // Name, IP and port are those stored in the log row.
        Assert.Equal(("NVR1", "192.0.2.1", 80, Day + " 09:00:00"), (vloss.NvrName, vloss.Ip, vloss.Port, vloss.StatusTime));

        AddStatus(1, 1, "Normal", "Recover", Day + " 10:00:00");
        con.GetNewHealthEvents("0", Day + " " + con.ListStatus[0].StatusTime.Split(' ')[1], DayEnd, 20, "English", false);
        Assert.Equal(new[] { "Recovering", "VLOSS", "Offline" }, con.ListStatus.Select(s => s.HealthStatus));
        Assert.Equal(3, con.IStatusTotalRecords);
    }

    // Date navigation: a day's logs hold that day's rows only
    [Fact]
    public void LogsFollowTheDate()
    {
        TestDatabase.Create();
        AddNvr(1, "Lobby", "192.0.2.1", 1);
        // Rows one or two seconds either side of midnight belong to the neighbouring day only.
        AddEvent(2, 5, "Motion", "2024-03-04 23:59:58");
        AddEvent(2, 5, "Alarm", Day + " 00:00:01");
        AddStatus(1, 0, "Offline", "", "2024-03-06 00:00:01");

        Controller con = new Controller();
        DateTime prev = DateTime.Parse(Day).AddDays(-1), next = DateTime.Parse(Day).AddDays(1);
        con.GetEventTriggerLog("0", prev.ToString("yyyy-MM-dd 00:00:00"), prev.ToString("yyyy-MM-dd 23:59:59"), 1, 50, "English", false);
        Assert.Equal(new[] { "Motion" }, con.ListEvent.Select(e => e.EventName));
        con.GetEventTriggerLog("0", DayStart, DayEnd, 1, 50, "English", false);
        Assert.Equal(new[] { "Alarm" }, con.ListEvent.Select(e => e.EventName));
        con.GetNvrPushLog("0", DayStart, DayEnd, 1, 50, "English");
        Assert.Empty(con.ListStatus);
        con.GetNvrPushLog("0", next.ToString("yyyy-MM-dd 00:00:00"), next.ToString("yyyy-MM-dd 23:59:59"), 1, 50, "English");
        Assert.Single(con.ListStatus);
    }

    // Company name from the database (the OEM's, without a custom logo; GetCompanyInfo makes the logo, a WPF
    // image, so it can't run here)
    [Fact]
    public void CompanyNameFromDatabase()
    {
        TestDatabase.Create();
        Controller con = new Controller();
        // The company name is read from cms_logo on each call, so a changed name shows on the next
        // CheckOEM.
        con.CheckOEM();
        Assert.Equal("MELBETRA", con.StrCompany);
        TestDatabase.Execute("UPDATE cms_logo SET name = 'ACME'");
        con.CheckOEM();
        Assert.Equal("ACME", con.StrCompany);
    }

    #endregion

    #region Rules the jobs rest on

    // Each channel's light: check off > video loss > SD card error > recovering > alarm > PIR > motion > normal
    [Fact]
    public void ChannelLightClasses()
    {
        TestDatabase.Create();
        // Channel n has every condition of the columns up to its own; channel 9 also has its
        // health check off.
        AddNvr(1, "Lobby", "192.0.2.1", 9, new Dictionary<string, string>
        {
            ["motion"] = "0,1,1,1,1,1,1,1,1",
            ["pir_motion"] = "0,0,1,1,1,1,1,1,1",
            ["alarm"] = "0,0,0,1,1,1,1,1,1",
            ["channel_recover"] = "-1,-1,-1,-1,50,50,50,50,50",
            ["channel_sd"] = "0,0,0,0,0,1,2,1,1",
            ["channel_status"] = "0,0,0,0,0,0,0,1,1",
        }, healthCheckOff: 9);

        List<SubBlockData> chs = Board().DictBlockData[1].ListChannel;

        // Channel 5 is recovering at 50, channels 6 and 8 have SD card value 1 and channel 7 value
        // 2, but channel 8's video loss wins over its SD card, and channel 9's disabled check wins
        // over everything.
        string[] classes = { "statusLightGreen", "statusLightLightBlue", "statusLightBlue", "statusLightDarkBlue", "statusLightOrange",
            "statusLightRed", "statusLightRed", "statusLightBlack", "statusLightGrey" };
        Assert.Equal(classes.Select(c => SubBlockData.DictLight[c]), chs.Select(c => c.Light));
        Assert.Equal(new[] { "2Mb", "Motion", "PIR", "Alarm", "50%", "Error", "Full", "VLOSS", "" }, chs.Select(c => c.Stat));
    }

    // A recorder whose last push is older than a minute, or that never pushed, is offline with all lights black
    [Fact]
    public void OfflineByPushAge()
    {
        TestDatabase.Create();
        // 50 seconds is fresh and 70 is stale, so the limit lies between them; a null update time
        // counts as stale.
        AddNvr(1, "Fresh", "192.0.2.1", 2, new Dictionary<string, string> { ["update_time"] = Ago(50) });
        AddNvr(10, "Stale", "192.0.2.2", 2, new Dictionary<string, string> { ["update_time"] = Ago(70) });
        AddNvr(20, "Never", "192.0.2.3", 2, new Dictionary<string, string> { ["update_time"] = null });

        Controller con = Board();

        Assert.Equal("Normal", con.DictBlockData[1].Stat);
        foreach (int id in new[] { 10, 20 })
        {
            MainBlockData block = con.DictBlockData[id];
            Assert.Equal(("Offline", "Offline", "Offline", "Offline"), (block.Stat, block.HddStat, block.PwrStat, block.FanStat));
            Assert.All(block.ListChannel, c => Assert.Equal((SubBlockData.DictLight["statusLightBlack"], "Offline"), (c.Light, c.Stat)));
        }
    }

    // Pages: the count of pages, and a page past the last one gives the last one (blocks, events, statuses)
    [Fact]
    public void PagingBounds()
    {
        TestDatabase.Create();
        for (int i = 0; i < 3; i++)
        {
            // NVRs 1, 11 and 21 of one channel each; events and statuses all fall on the same day,
            // at hours 1 to 3.
            AddNvr(1 + 10 * i, "NVR" + i, "192.0.2." + (i + 1), 1);
            AddEvent(2, i, "Motion", Day + " 0" + (i + 1) + ":00:00");
            AddStatus(1, 1, "Normal", "Vloss", Day + " 0" + (i + 1) + ":00:00");
        }

        // Three blocks at two a page make two pages; page 9 gives page 2, holding only the third
        // block.
        Controller con = Board(page: 9, limit: 2);
        Assert.Equal(2, con.IBlockTotalPages);
        Assert.Equal(new[] { 21 }, con.DictBlockData.Keys);

        con.GetEventTriggerLog("0", DayStart, DayEnd, 9, 2, "English", false);
        Assert.Equal((2, 2, 3), (con.IEventPage, con.IEventTotalPages, con.IEventTotalRecords));
        // Newest first, so the last page holds the oldest event.
        Assert.Equal(new[] { 0 }, con.ListEvent.Select(e => e.MapId));

        con.GetNvrPushLog("0", DayStart, DayEnd, 9, 2, "English");
        Assert.Equal((2, 2, 3), (con.IStatusPage, con.IStatusTotalPages, con.IStatusTotalRecords));
        Assert.Equal(new[] { Day + " 01:00:00" }, con.ListStatus.Select(s => s.StatusTime));
    }

    // Sorting by name or IP, up or down; without a sort, or with one that is no column name, the most channels first
    [Fact]
    public void SortParameters()
    {
        TestDatabase.Create();
        AddNvr(1, "Bravo", "192.0.2.30", 1);
        AddNvr(10, "Alpha", "192.0.2.10", 1);
        AddNvr(20, "Charlie", "192.0.2.20", 2);

        // The sort direction is taken in any letter case.
        Assert.Equal(new[] { 10, 1, 20 }, Board(sortBy: "device_name", sortDir: "ASC").DictBlockData.Keys);
        Assert.Equal(new[] { 20, 1, 10 }, Board(sortBy: "device_name", sortDir: "DESC").DictBlockData.Keys);
        Assert.Equal(new[] { 1, 20, 10 }, Board(sortBy: "SourceIp", sortDir: "desc").DictBlockData.Keys);
        Assert.Equal(new[] { 10, 20, 1 }, Board(sortBy: "SourceIp", sortDir: "; DROP").DictBlockData.Keys);
        Assert.Equal(new[] { 20, 10, 1 }, Board().DictBlockData.Keys);
        // Text that isn't a column name is not used as a sort and gives the default order, the NVR
        // of most channels first.
        Assert.Equal(new[] { 20, 10, 1 }, Board(sortBy: "device_name; DELETE FROM avmediaserver", sortDir: "ASC").DictBlockData.Keys);
    }

    // The statuses and event names in the board's language
    [Fact]
    public void Translation()
    {
        TestDatabase.Create();
        AddNvr(1, "Lobby", "192.0.2.1", 2, new Dictionary<string, string> { ["channel_status"] = "1,0", ["hdd_status"] = "HDD1=Fail" });
        AddNvr(10, "Yard", "192.0.2.2", 1, new Dictionary<string, string> { ["update_time"] = Ago(600) });
        AddEvent(2, 5, "Motion", Day + " 08:00:00");
        AddStatus(1, 1, "Normal", "Recover", Day + " 08:00:00");

        // Statuses are given in the language of the call, from its language file.
        Controller con = Board("Chinese");
        Assert.Equal(("硬碟1:故障 ", "正常", "影像遺失"), (con.DictBlockData[1].HddStat, con.DictBlockData[1].PwrStat, con.DictBlockData[1].ListChannel[0].Stat));
        // An offline block's HDD status is translated too.
        Assert.Equal("離線", con.DictBlockData[10].HddStat);
        Assert.Equal("Offline", con.DictBlockData[10].Stat); // the block's state stays a key for its colour

        con.GetEventTriggerLog("0", DayStart, DayEnd, 1, 50, "Czech", false);
        Assert.Equal("Pohyb", con.ListEvent[0].EventName);
        con.GetNvrPushLog("0", DayStart, DayEnd, 1, 50, "French");
        Assert.Equal("Recouvrement en cours", con.ListStatus[0].HealthStatus);
        con.GetNvrPushLog("0", DayStart, DayEnd, 1, 50, "English");
        Assert.Equal("Recovering", con.ListStatus[0].HealthStatus);
    }

    #endregion
}
