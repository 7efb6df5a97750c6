// The CMS's data jobs through VMS.Controller, on a database made from the schema and a recorder stand-in on 127.0.0.1
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using QAvtechDeviceSearch;
using StandIns;
using VMS;
using Xunit;

/// <summary>
/// Every fact starts from TestDatabase.Create, either through NewController or directly, so no test
/// relies on rows another test inserted; the Recorder objects each listen on their own port and are
/// disposed at the end of their using block.
/// </summary>
public class CmsJobTests
{
    /// <summary>
    /// The administrator's user id as a string: UpdateUserPassword(Admin, ...) changes the password
    /// that Login("admin", ...) checks, so this id is that account; it is pasted as-is into
    /// per-user calls and into the SQL text below.
    /// </summary>
    internal const string Admin = "1";

    // A fresh database and the CMS's controller on it, the administrator's devices loaded
    internal static Controller NewController()
    {
        TestDatabase.Create();
        return new Controller("SQLite");
    }

    // A camera written as the add-device job writes it, with the user's permissions on it
    internal static void InsertCamera(int id, string name, string live = "1", string userId = Admin)
    {
        TestDatabase.Execute($"INSERT INTO privilege_device (device_id, device_name, device_group_id, device_channels) VALUES ({id}, '{name}', 9, 1);" +
            $"INSERT INTO avmediaserver (DeviceId, SourceIp, SourcePort, SourceUserId, SourceUserPw, SourceCh) VALUES ({id}, '192.0.2.{id}', 80, 'admin', 'admin', '/ch0');" +
            $"INSERT INTO privilege_user_device_permission (userId, deviceId, live, playback, backup, record) VALUES ({userId}, {id}, {live}, 1, 1, 1);");
    }

    // The add-device job's answer for the device on 127.0.0.1:port ("1": added, ...)
    internal static string AddDevice(Controller controller, int port, string name, int maxDevices = 256)
    {
        return controller.AddNewDevice_helper(name, "127.0.0.1", port.ToString(), "admin", "admin", false, false, maxDevices, false, "-1", true, "0")
            .GetElementsByTagName("status")[0].InnerText;
    }

    // A port of this machine that nothing listens on
    internal static int FreePort()
    {
        // Port 0 asks the operating system to choose any free loopback port.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        // The chosen port is only known once the listener has started, so it is read back from the
        // local endpoint.
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        return port;
    }

    [Fact]
    public void LoginChecksThePasswordAndKeepsTheAutoLogin()
    {
        Controller controller = NewController();
        Assert.Equal(("127.0.0.1", "8088"), (controller.StrRemoteRecordIp, controller.StrRemoteRecordPort));   // CMS Record's, from record_remote
        controller.SetLanguage("Deutsch", null);   // chosen on the login panel, before any user: nothing saved
        Assert.Equal("0", TestDatabase.Scalar("SELECT COUNT(*) FROM display_config WHERE language_vms = 'Deutsch'"));
        Assert.Equal("", controller.Login("admin", "wrong", true).GetElementsByTagName("login")[0].InnerText);
        Assert.Equal("", controller.GetAutoLogin()[0]);

        var xml = controller.Login("admin", "admin", true);
        Assert.Equal("admin", xml.GetElementsByTagName("login")[0].InnerText);
        Assert.Equal("4", xml.GetElementsByTagName("userLv")[0].InnerText);
        Assert.Equal("1", xml.GetElementsByTagName("addMember")[0].InnerText);
        Assert.Equal(new[] { "admin", "admin" }, controller.GetAutoLogin());
        // The per-user auto-login flag is stored separately from the remembered name and password,
        // and it is toggled off and on here to show each value is kept.
        controller.SetAutoLogin(Admin, false);
        Assert.False(controller.GetAutoLogin(Admin));
        controller.SetAutoLogin(Admin, true);
        Assert.True(controller.GetAutoLogin(Admin));
        Assert.Equal("admin", controller.GetDefaultLogin()[0]);

        controller.UpdateUserPassword(Admin, "secret");
        controller.SetLoginPrompt(Admin, 1);   // as the password dialog does after it
        Assert.Equal("", controller.GetDefaultLogin()[0]);
        // The old password is rejected and the new one accepted, so the stored password really
        // changed.
        Assert.Equal("", controller.Login("admin", "admin", false).GetElementsByTagName("login")[0].InnerText);
        Assert.Equal("admin", controller.Login("admin", "secret", false).GetElementsByTagName("login")[0].InnerText);
        Assert.Equal("", controller.GetAutoLogin()[0]);
    }

    [Fact]
    public void WindowsUsersGetAnAccountThatNeedsTheirWindowsPassword()
    {
        Controller controller = NewController();
        controller.SyncWindowsUsers();
        controller.SyncWindowsUsers();

        Assert.Equal("1", TestDatabase.Scalar($"SELECT COUNT(*) FROM privilege_controller_user WHERE clerk_card_id = '{Environment.UserName}' AND is_windows_account = 1"));
        // A Windows account logged in with an empty password gets the marker
        // windows_blank_password instead of its user name in the login element.
        Assert.Equal("windows_blank_password", controller.Login(Environment.UserName, "", false).GetElementsByTagName("login")[0].InnerText);
    }

    [Fact]
    public void AddedCameraIsListedSearchedRenamedAndDeleted()
    {
        Controller controller = NewController();
        using (Recorder recorder = new Recorder())
        {
            Assert.Equal("1", AddDevice(controller, recorder.Port, "Gate"));
            Assert.False(controller.IsIPAddressUnique("127.0.0.1", recorder.Port.ToString()));
            Assert.False(controller.IsDeviceNameUnique("Gate"));

            // The first argument is a name filter; an empty string lists every device the user may
            // see.
            controller.LoadDeviceList("", Admin);
            Device gate = Assert.Single(controller.ListDevice);
            // The model name comes from what the recorder answered during the add, not from the
            // arguments of AddDevice.
            Assert.Equal("AVM100", gate.DeviceModelName);
            Assert.Equal("1", gate.IsLivePerm);
            Assert.Equal("Stop", gate.DeviceRecStatus);   // recorded by the record server, not recording yet

            InsertCamera(50, "Yard");
            // The filter "ar" matches "Yard" but not "Gate", so one device is left.
            controller.LoadDeviceList("ar", Admin);
            Assert.Equal("Yard", Assert.Single(controller.ListDevice).DeviceName);

            controller.LoadDeviceList("", Admin);
            controller.RenameDevice(gate.DeviceId, "Front gate");
            controller.DA.UpdateBatchInfoData(controller.DeleteDevice(controller.ListDevice.Find(d => d.DeviceId == gate.DeviceId)));
            controller.LoadDeviceList("", Admin);
            Assert.Equal("Yard", Assert.Single(controller.ListDevice).DeviceName);
            Assert.Equal("0", TestDatabase.Scalar("SELECT COUNT(*) FROM record_info WHERE device_id = " + gate.DeviceId));

            Assert.Equal("1", AddDevice(controller, recorder.Port, "Gate & Door"));
            controller.LoadDeviceList("", Admin);
            Assert.Contains(controller.ListDevice, d => d.DeviceName.EndsWith(" Gate & Door"));
        }
    }

    [Fact]
    public void AddedDvrListsItsChannelsUnderIt()
    {
        Controller controller = NewController();
        // The object initializer makes the recorder answer as a two-channel DVR before the add
        // runs.
        using (Recorder recorder = new Recorder { DeviceType = "DVR", ProductName = "DVR 2CH", ProductId = "DVR200", Channels = 2 })
        {
            Assert.Equal("3", AddDevice(controller, recorder.Port, "Shop"));

            controller.LoadDeviceList("", Admin);
            // The channels are named after the DVR with _1 and _2 appended; the names are sorted
            // so the order of ListDevice does not matter.
            Assert.Equal(new[] { "Shop", "Shop_1", "Shop_2" }, controller.ListDevice.Select(d => d.DeviceName).OrderBy(n => n));
            Device dvr = controller.ListDevice.Find(d => d.DeviceName == "Shop");
            Assert.True(dvr.IsParent);
            Assert.Equal("2", dvr.DeviceTotalChannels);
            // Every row except the DVR itself carries the DVR's id as its parent id.
            Assert.All(controller.ListDevice.Where(d => d != dvr), ch => Assert.Equal(dvr.DeviceId, ch.DeviceParentId));
        }
    }

    [Fact]
    public void ScannedDeviceGetsItsNewAddressThroughItsCgi()
    {
        Controller controller = NewController();
        using (Recorder recorder = new Recorder())
        {
            // The LAN search asks the recorder on this machine; a 2-channel NVR lists itself and its channels
            DeviceSearch.SearchEndPoint = new IPEndPoint(IPAddress.Loopback, recorder.SearchPort);
            // These properties are set after the search endpoint points at the recorder, so the
            // scan below sees an NVR with two channels.
            recorder.DeviceType = "NVR";
            recorder.Channels = 2;
            // With Vloss "2", only the second channel is reported with video loss: index 2 of the
            // scanned list ends in VLOSS, while index 1 does not.
            recorder.Vloss = "2";
            controller.ScanDevice();
            string port = recorder.Port.ToString();
            Assert.Equal(new[] { "NVR", "Channel", "Channel" }, controller.ListScannedDevice.Select(d => d.DeviceType));
            // Channels are listed at the NVR's port plus their channel number; for a recorder on
            // port 5000 the list would read 5000, 5001, 5002.
            Assert.Equal(new[] { port, (recorder.Port + 1).ToString(), (recorder.Port + 2).ToString() }, controller.ListScannedDevice.Select(d => d.DevicePort));
            Assert.EndsWith("VLOSS", controller.ListScannedDevice[2].DeviceModel);
            Assert.DoesNotContain("VLOSS", controller.ListScannedDevice[1].DeviceModel);

            recorder.DeviceType = "IP";
            recorder.Channels = 1;
            controller.ScanDevice();
            Assert.Equal("1", AddDevice(controller, recorder.Port, "Gate"));
            // Nothing was scanned on port "1", so the lookup returns null instead of throwing.
            Assert.Null(controller.GetScannedDeviceByIpPort("127.0.0.1", "1"));
            controller.LoadDeviceList("", Admin);

            // EditDevice returns 1 on success, and the new port reaches three places: the
            // recorder's own configuration (through its CGI), the scanned list, and the SourcePort
            // column.
            Assert.Equal(1, controller.EditDevice(controller.ListDevice[0], "127.0.0.1", "8081", "admin", "admin"));
            Assert.Equal("8081", recorder.DictConfig["Network.HttpPort"]);
            Assert.Equal("8081", controller.ListScannedDevice[0].DevicePort);
            Assert.Equal("8081", TestDatabase.Scalar("SELECT SourcePort FROM avmediaserver"));
        }
    }

    [Fact]
    public void GroupsAreCreatedRenamedFilledAndDeleted()
    {
        Controller controller = NewController();
        InsertCamera(1, "A");
        InsertCamera(2, "B", live: "0");
        InsertCamera(3, "C");
        controller.LoadDeviceList("", Admin);

        // With the full device list first and the third device in the last list, the stored ids
        // are "1,2", so the device in that last list is left out of the group.
        controller.AddDeviceGroup("Hall", 4, controller.ListDevice, new List<Device>(), new List<Device> { controller.ListDevice[2] });
        controller.LoadGroupList();
        Group hall = Assert.Single(controller.ListGroup);
        Assert.Equal("1,2", hall.DeviceIds);
        Assert.False(controller.IsGroupNameUnique("Hall"));

        controller.RenameGroup(hall.GroupId, "Lobby");
        // LoadGroupMembers keeps only the members the user may view live, so device 2, inserted
        // with live "0", is missing from the members.
        controller.LoadGroupMembers(hall, Admin);
        Assert.Equal("1", Assert.Single(controller.ListGroupMember).DeviceId);   // no live permission on 2

        controller.DeleteGroupMember(hall, controller.ListDevice[0]);
        controller.LoadGroupList();
        Assert.Equal(("Lobby", "2"), (controller.ListGroup[0].GroupName, controller.ListGroup[0].DeviceIds));

        controller.DeleteDeviceGroup(controller.ListGroup[0]);
        controller.LoadGroupList();
        Assert.Empty(controller.ListGroup);

        // A deleted device leaves the groups and layouts, and the ids that hold its digits stay
        InsertCamera(11, "K");
        InsertCamera(21, "L");
        // Layout 4 holds a fixed number of positions, with 0 for an empty one, while layout 0
        // holds only ids. Both contain 11 and 21, whose digits include the deleted id 1.
        TestDatabase.Execute("INSERT INTO device_group (group_name, device_ids) VALUES ('Yard', '1,11,21');" +
            "UPDATE device_live SET device_ids = '1,11,21,0' WHERE layout_id = 4 AND user_id = " + Admin + ";" +
            "UPDATE device_live SET device_ids = '21,1,11' WHERE layout_id = 0 AND user_id = " + Admin);
        controller.LoadDeviceList("", Admin);
        controller.DA.UpdateBatchInfoData(controller.DeleteDevice(controller.ListDevice.Find(d => d.DeviceId == "1")));
        Assert.Equal("11,21", TestDatabase.Scalar("SELECT device_ids FROM device_group WHERE group_name = 'Yard'"));
        // In the positional layout, the deleted device's slot becomes 0 so the later cameras keep
        // their positions; in layout 0 its id is removed, leaving "21,11".
        Assert.Equal("0,11,21,0", TestDatabase.Scalar("SELECT device_ids FROM device_live WHERE layout_id = 4 AND user_id = " + Admin));
        Assert.Equal("21,11", TestDatabase.Scalar("SELECT device_ids FROM device_live WHERE layout_id = 0 AND user_id = " + Admin));   // not another layout's ids

        // Devices deleted together (as the device table's delete sends them) all leave the group
        List<string> sqlUpdate = controller.DeleteDevice(controller.ListDevice.Find(d => d.DeviceId == "11"));
        sqlUpdate.AddRange(controller.DeleteDevice(controller.ListDevice.Find(d => d.DeviceId == "21")));
        controller.DA.UpdateBatchInfoData(sqlUpdate);
        Assert.Equal("", TestDatabase.Scalar("SELECT device_ids FROM device_group WHERE group_name = 'Yard'"));
    }

    [Fact]
    public void DevicesJoinAnExistingGroupOnceAfterItsMembers()
    {
        Controller controller = NewController();
        InsertCamera(1, "A");
        InsertCamera(2, "B");
        InsertCamera(3, "C");
        controller.LoadDeviceList("", Admin);
        controller.AddDeviceGroup("Hall", 4, new List<Device> { controller.ListDevice[1] }, new List<Device>(), new List<Device>());
        controller.LoadGroupList();

        // Device 2 was already a member; adding all devices while excluding the third gives "2,1".
        // The existing member stays first, device 1 is appended, and device 2 is not added twice.
        controller.AddGroupMembers(controller.ListGroup[0], controller.ListDevice, new List<Device>(), new List<Device> { controller.ListDevice[2] });
        controller.LoadGroupList();
        Assert.Equal("2,1", controller.ListGroup[0].DeviceIds);
    }

    [Fact]
    public void FolderGroupsAreTheRecordFoldersBesideTheDefault()
    {
        Controller controller = NewController();
        controller.GetRecDir();
        TestDatabase.Execute($"INSERT INTO record_info (device_id, output_dir) VALUES (1, 'D:/Rec'), (2, 'D:/Rec'), (3, '{controller.StrRecDir}')");

        // The folder groups leave out the default record folder, so only the other folder appears,
        // with its two devices.
        controller.LoadFolderGroupList();
        FolderGroup folder = Assert.Single(controller.ListFolderGroup);
        Assert.Equal(("D:/Rec", 2), (folder.Path, folder.Count));
        Assert.Equal(new[] { 1, 2 }, controller.GetDeviceIDByRecFolder("D:/Rec").OrderBy(id => id));
    }

    [Fact]
    public void UsersAndUserGroupsAreAddedWithPermissionsAndDeleted()
    {
        Controller controller = NewController();
        InsertCamera(1, "A");
        controller.SaveUserGroupSettings("0", "Guards", false, false, false, true, true, false, false, false, false);
        controller.LoadUserGroupList();
        UserGroup guards = controller.ListUserGroup.Find(g => g.GroupName == "Guards");
        Assert.Equal(("log,changePassword", "1000"), (guards.GroupAllowedModule, guards.CameraPermissions));

        Assert.True(controller.SaveUserSettings(Admin, "0", "joe", "pw", guards.GroupId, "Joe", 0));
        controller.LoadUserList(guards);
        User joe = Assert.Single(controller.ListUser);
        Assert.Equal("1", TestDatabase.Scalar($"SELECT live FROM privilege_user_device_permission WHERE userId = {joe.UserId} AND deviceId = 1"));
        Assert.Equal("0", TestDatabase.Scalar($"SELECT playback FROM privilege_user_device_permission WHERE userId = {joe.UserId} AND deviceId = 1"));

        // This turns off only the live permission for this user on device 1, which
        // LoadDevicePermsList then shows.
        controller.SetUserCameraPermission(joe.UserId, "1", "0", "192.0.2.1", "live", "0", "0");
        controller.LoadDevicePermsList(joe.UserId);
        Assert.Equal("0", Assert.Single(controller.ListDevicePerms).IsLivePerm);
        // The user's group allows changePassword, so the login XML marks it with "1".
        Assert.Equal("1", controller.Login("joe", "pw", false).GetElementsByTagName("changePassword")[0].InnerText);

        // Deleting the group also removes its users' permission rows and live layout rows, which
        // the two counts below check.
        Assert.True(controller.DeleteUserGroup("4", guards));
        Assert.Equal("0", TestDatabase.Scalar($"SELECT COUNT(*) FROM privilege_user_device_permission WHERE userId = {joe.UserId}"));
        Assert.Equal("0", TestDatabase.Scalar($"SELECT COUNT(*) FROM device_live WHERE user_id = {joe.UserId}"));
    }

    [Fact]
    public void LiveLayoutTakesDevicesInFreePositionsAndKeepsThem()
    {
        Controller controller = NewController();
        for (int id = 1; id <= 3; id++)
            InsertCamera(id, "Cam" + id);
        controller.LoadDeviceList("", Admin);
        Hashtable htMap = new Hashtable { { 0, "7" } };   // a map takes the first position

        // LoadLiveList returns the layout the user last selected, here 4, which then sets the
        // number of positions.
        controller.UpdateSelectedLayout(4, Admin);
        int layout = controller.LoadLiveList(0, 1, Admin);
        Assert.Equal(4, layout);
        // The map holds position 0, so the two devices go to positions 1 and 2, giving ids 0,1,2,0
        // across the four positions of layout 4.
        controller.AddToLive(layout, 1, controller.ListDevice.Take(2).ToList(), new List<Device>(), new List<Device>(), Admin, htMap, new Hashtable(), -1);
        Assert.Equal(new[] { "0", "1", "2", "0" }, controller.ListLiveId);
        // ListLive holds only the placed devices, not the empty or map positions.
        Assert.Equal(2, controller.ListLive.Count);
        Assert.True(controller.IsDeviceInAnyLayout("2", Admin));
        Assert.Equal(2, controller.GetLiveExistChannels());

        // Removing device 1 empties its slot without moving device 2 out of position 2.
        controller.DeleteFromLive(layout, 1, controller.ListDevice[0], Admin);
        Assert.Equal(new[] { "0", "0", "2", "0" }, controller.ListLiveId);
        Assert.False(controller.IsDeviceInLayout("1", 4, Admin));

        controller.DeleteAllFromLive(layout, Admin);
        Assert.Empty(controller.ListLive);
        Assert.False(controller.IsDeviceInAnyLayout("2", Admin));
    }

    [Fact]
    public void NewEventsComeOnTopOfTheListOnce()
    {
        Controller controller = NewController();
        InsertCamera(1, "Door");
        TestDatabase.Execute("INSERT INTO event_log (device_id, event_name, event_time) VALUES (1, 'MOTION', '2024-05-01 10:00:00')");
        // The first load takes in the existing event, so the next GetNewEvents call finds nothing
        // new and returns 0.
        controller.LoadEventList();
        Assert.Equal("Door", Assert.Single(controller.ListEvent).DeviceName);
        Assert.Equal(0, controller.GetNewEvents());

        TestDatabase.Execute("INSERT INTO event_log (device_id, event_name, event_time) VALUES (1, 'ALARM', '2024-05-01 10:05:00')");
        // After one more row the call returns 2 and puts the newest event at index 0; calling it
        // again returns 0, so each event is announced once.
        Assert.Equal(2, controller.GetNewEvents());
        Assert.Equal("ALARM", controller.ListEvent[0].EventName);
        Assert.Equal(0, controller.GetNewEvents());

        controller.LoadDeviceList("", Admin);
        // Without a row in event_sound, the sound name is eventTrigger_ followed by the language;
        // once a row exists for the device, that row's name is used instead.
        Assert.Equal("eventTrigger_English", controller.GetCustomSound(controller.ListDevice[0], "English"));
        TestDatabase.Execute("INSERT INTO event_sound (device_id, sound_name) VALUES (1, 'doorbell')");
        Assert.Equal("doorbell", controller.GetCustomSound(controller.ListDevice[0], "English"));
    }

    [Fact]
    public void MapPositionsInTheLiveViewAreKeptPerUser()
    {
        Controller controller = NewController();
        // A building, floor and area are inserted so that a map with id 1 exists for the positions
        // below.
        TestDatabase.Execute("INSERT INTO privilege_building (building_name) VALUES ('Building 1');" +
            "INSERT INTO privilege_floor (floor_name, building_id) VALUES ('Ground', 1);" +
            "INSERT INTO privilege_area (area_name, area_path, floor_id) VALUES ('Ground', '0 0,0 10,10 10,10 0', 1)");

        controller.SetMapPos(Admin, "1", 0, 3);
        // A second position for the same user and map replaces the first, leaving one row with
        // live_pos 5.
        controller.SetMapPos(Admin, "1", 0, 5);
        System.Data.DataTable positions = controller.GetMapPos(Admin);
        Assert.Equal(1, positions.Rows.Count);
        Assert.Equal(("1", "5"), (positions.Rows[0]["map_id"].ToString(), positions.Rows[0]["live_pos"].ToString()));

        // Clearing with the stored position removes the row, and none are left.
        controller.ClearMapPos(Admin, "1", 0, 5);
        Assert.Equal(0, controller.GetMapPos(Admin).Rows.Count);
    }

    // Language: SetLanguage loads Language_English.csv; every text that the CMS's windows name stands in it
    [Fact]
    public void LanguageFileHoldsEveryTextTheCmsNames()
    {
        TestDatabase.AssertLanguageFileHoldsTheKeysOf("001_CMS");
    }

    [Fact]
    public void SettingsAreSavedPerUserAndMachine()
    {
        Controller controller = NewController();
        File.WriteAllText(Path.Combine(TestDatabase.Folder, "Language_Deutsch.csv"), "MW:btnLogin,Anmelden\n");
        // The Deutsch file exists only while GetAllLanguages runs, and the list still contains
        // Deutsch after the file is deleted, so the languages are read during this call.
        controller.GetAllLanguages();
        File.Delete(Path.Combine(TestDatabase.Folder, "Language_Deutsch.csv"));
        Assert.Contains("Deutsch", controller.vmsLang.LanguageList);
        Assert.True(controller.SaveLanguage("Français"));
        // Saving the same language a second time returns false.
        Assert.False(controller.SaveLanguage("Français"));

        // The language is stored for the user, and the next login reports it in its language
        // element.
        controller.SetLanguage("Français", Admin);
        Assert.Equal("Français", controller.Login("admin", "admin", false).GetElementsByTagName("language")[0].InnerText);

        controller.SetSnapshotDir("/tmp/shots");
        // The in-memory value is cleared so that GetSnapshotDir has to read the saved folder back
        // from storage.
        controller.StrSnapshotDir = "";
        controller.GetSnapshotDir();
        Assert.Equal("/tmp/shots", controller.StrSnapshotDir);

        // The video settings start as three zeros and are read back exactly as they were saved.
        Assert.Equal(new[] { 0, 0, 0 }, controller.GetVideoSetting());
        controller.SetVideoSetting(new[] { 0, 1, 1 });
        Assert.Equal(new[] { 0, 1, 1 }, controller.GetVideoSetting());
        Assert.Equal("", controller.GetMultiDisplay(Admin));
        controller.SetMultiDisplay("1:Main Window,0:Playback", Admin);
        Assert.Equal("1:Main Window,0:Playback", controller.GetMultiDisplay(Admin));
        // The tutorial starts enabled for the user, and UpdateTutorStatus(0) turns it off.
        Assert.True(controller.GetTutorStatus(Admin));
        controller.UpdateTutorStatus(0, Admin);
        Assert.False(controller.GetTutorStatus(Admin));
        controller.GetMaxRecord();
        // GetMaxRecord fills IMaxRecord, which is 64 on the fresh database.
        Assert.Equal(64, controller.IMaxRecord);
    }

    [Fact]
    public void ExportedSettingsAreImportedBack()
    {
        Controller controller = NewController();
        string tpp = Path.Combine(TestDatabase.Folder, "tpp");
        File.WriteAllText(tpp, "0|notepad.exe");
        // ExportSettings returns the path of the archive it writes into the given folder.
        string zip = controller.ExportSettings(Directory.CreateDirectory(Path.Combine(TestDatabase.Folder, "export")).FullName);

        controller.SetMultiDisplay("0:Main Window", Admin);
        File.Delete(tpp);
        // Changes made after the export are undone by the import: the multi-display setting goes
        // back to empty and the deleted tpp file is restored.
        controller.ImportSettings(zip);
        Assert.Equal("", controller.GetMultiDisplay(Admin));
        Assert.Equal("0|notepad.exe", File.ReadAllText(tpp));
        File.Delete(tpp);
        File.Delete(zip);
    }

    [Fact]
    public void RecordingPresetsAndDeviceSettingsGoThroughTheDevice()
    {
        Controller controller = NewController();
        using (Recorder recorder = new Recorder())
        {
            // These are the preset names the recorder returns from its preset list CGI.
            recorder.ListPreset.AddRange(new[] { "Door", "Window" });
            AddDevice(controller, recorder.Port, "Gate");
            controller.LoadDeviceList("", Admin);
            Device gate = controller.ListDevice[0];

            // On add, the device's stream profiles are stored in record_info.
            Assert.Contains("<profileName>HD1080P</profileName>", TestDatabase.Scalar("SELECT profiles FROM record_info"));
            // ToggleRecord with 1 sets is_recording on the stream that belongs to the device's
            // record_info row.
            controller.ToggleRecord(gate, 1);
            Assert.Equal("1", TestDatabase.Scalar("SELECT is_recording FROM record_stream WHERE stream_id = (SELECT stream_id FROM record_info)"));

            controller.LoadPresets(gate.DeviceIp, gate.DevicePort, "admin", "admin", "cgi-bin/supervisor/Preset.cgi", "list", "", "0");
            Assert.Equal(new[] { "Door", "Window" }, controller.ListPresets);
            // A numeric preset is sent as goto_preset with the number as given.
            controller.ExecNumPreset(gate, "2");
            Assert.Contains(recorder.ListRequest, r => r.Contains("PTZ.cgi?action=goto_preset&num=2"));

            // A PTZ camera on a DVR at PTZ address 1: its frame's checksum follows the address
            TestDatabase.Execute("UPDATE privilege_device SET ptz_id = 1 WHERE device_id = " + gate.DeviceId);
            // The command is sent from another thread, so the test waits up to five seconds for
            // the Serial.cgi request and locks the list that the recorder fills on its own thread.
            controller.ExecPtzCommand_original(gate.DeviceId, gate.DeviceIp, gate.DevicePort, "1", "admin", "admin", "ZOOM_IN", "PTZ", "", 10, 10, true, false);
            Assert.True(SpinWait.SpinUntil(() => { lock (recorder.ListRequest) return recorder.ListRequest.Exists(r => r.Contains("Serial.cgi")); }, 5000));
            // The frame is URL-encoded in the request, so it is unescaped before it is compared.
            Assert.Contains("data=07 D0 01 55 4B FE FF 6E 00 23", Uri.UnescapeDataString(recorder.ListRequest.Find(r => r.Contains("Serial.cgi"))));

            controller.SetAlarmOut(gate, 1);
            Assert.Equal(1, recorder.AlarmOut);
            // UpdateLogin returns true and stores the new password in SourceUserPw.
            Assert.True(controller.UpdateLogin(gate, "admin", "admin2"));
            Assert.Equal("admin2", TestDatabase.Scalar("SELECT SourceUserPw FROM avmediaserver"));

            recorder.OemName = "AVM200";
            // UpdateDevice returns the model the device now reports and stores it in device_info.
            Assert.Equal("AVM200", controller.UpdateDevice(gate, false));
            Assert.Equal("AVM200", TestDatabase.Scalar("SELECT device_info FROM privilege_device"));

            controller.SetDVRLiveMode(gate.DeviceId, true);
            Assert.True(controller.GetDVRLiveMode(gate.DeviceId));

            // An NVR's update reaches its own channels, not another device at the same address on another port
            InsertCamera(90, "Other");
            // Device 90 now shares the address but keeps port 80 from InsertCamera, so only the
            // port tells the two apart.
            TestDatabase.Execute("UPDATE avmediaserver SET SourceIp = '127.0.0.1' WHERE DeviceId = 90");
            gate.IsNVR = "1";
            // The gate is treated as an NVR that is its own parent, which makes UpdateDevice also
            // update the channel rows under it.
            gate.DeviceParentId = gate.DeviceId;
            recorder.OemName = "AVM300";
            controller.UpdateDevice(gate, false);
            Assert.Equal("AVM300", TestDatabase.Scalar("SELECT device_info FROM privilege_device WHERE device_id = " + gate.DeviceId));
            Assert.NotEqual("AVM300", TestDatabase.Scalar("SELECT device_info FROM privilege_device WHERE device_id = 90"));
        }
    }

    // Record: the main window's Record and Stop reach CMS Record (its stand-in on record_remote's port), whose statuses come back
    [Fact]
    public void RecordedDevicesAreRecordingUntilStopped()
    {
        TestDatabase.Create();
        // The port must change before the Controller is built, because the constructor reads the
        // record server's address and port.
        TestDatabase.Execute($"UPDATE record_remote SET port = '{FreePort()}'");
        Controller controller = new Controller("SQLite");
        // Every record call goes to the record server through RecordCGI and returns its answer
        // text.
        Func<string, string> record = cgi => controller.RecordCGI(controller.StrRemoteRecordIp, controller.StrRemoteRecordPort, cgi);
        using (Recorder recorder = new Recorder())
        using (Recorder recorderYard = new Recorder())
        using (new CMSRecord(TestDatabase.File))
        using (StreamReader push = new StreamReader(new WebClient().OpenRead($"http://127.0.0.1:{controller.StrRemoteRecordPort}/push.cgi")))
        {
            push.ReadLine();   // skipped by the main window
            AddDevice(controller, recorder.Port, "Gate");
            AddDevice(controller, recorderYard.Port, "Yard");
            // Reload makes the record server read the two devices added above.
            Assert.Equal("OK", record("Reload.cgi"));
            controller.LoadDeviceList("", Admin);
            Device gate = controller.ListDevice[0], yard = controller.ListDevice[1];
            // GetAllRecData updates DeviceRecStatus on the Device objects that are already loaded,
            // so gate and yard are read again after each call.
            controller.GetAllRecData();
            Assert.Equal("Stop", gate.DeviceRecStatus);

            // Record with only Gate selected, as the main window's SetRecord sends it
            record("StartRecord.cgi?Key=0");
            record("StartRecord.cgi?Key=" + gate.DeviceId);
            // PushedStatus blocks until a push message mentions the device, so the status is
            // checked only once the server has announced it.
            Assert.Equal("Recording", PushedStatus(push, gate.DeviceId));
            controller.GetAllRecData();
            Assert.Equal(("Recording", "Stop"), (gate.DeviceRecStatus, yard.DeviceRecStatus));

            record("StopRecord.cgi?Key=" + gate.DeviceId);
            Assert.Equal("Stop", PushedStatus(push, gate.DeviceId));
            controller.GetAllRecData();
            Assert.Equal("Stop", gate.DeviceRecStatus);
        }
    }

    // The device's next status on push.cgi, read as the main window's ListenRecordStatus reads it (the lines of a
    // <PushMessage> gathered), with the record folder's drive's size
    static string PushedStatus(StreamReader push, string id)
    {
        // xml collects one push message across lines; line holds the current line read from the
        // stream.
        string xml = "", line;
        while ((line = push.ReadLine()) != null)
        {
            // Only lines that start with a tag are collected into the message; any other lines are
            // dropped.
            if (line.Trim().StartsWith("<"))
                xml += line + "\n";
            // A message is parsed only when its closing tag arrives.
            if (line.Trim() != "</PushMessage>")
                continue;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            // The buffer is cleared so the next message starts empty, even when this message does
            // not mention the device.
            xml = "";
            Assert.True(double.Parse(doc.GetElementsByTagName("HDDInfos")[0].FirstChild.Attributes["Total"].Value) > 0);
            // The status sits two levels below the device's element; messages without the id are
            // skipped, and reading goes on with the next message.
            foreach (XmlNode x in doc.GetElementsByTagName("RecordStatuss")[0].ChildNodes)
                if (x.Attributes["ID"].Value == id)
                    return x.FirstChild.FirstChild.Attributes["Status"].Value;
        }
        // It returns null only when the stream ends before any message mentions the device.
        return null;
    }

    // The Firmware dialog's calls (FWUpdate) on the device of the device table, as the dialog is opened for it
    [Fact]
    public void FirmwareDialogShowsTheVersionAndTheUpgradeReachesTheDevice()
    {
        Controller controller = NewController();
        using (Recorder recorder = new Recorder { FirmwareVersion = "1.2.3" })
        {
            AddDevice(controller, recorder.Port, "Gate");
            controller.LoadDeviceList("", Admin);
            Device gate = controller.ListDevice[0];
            // The firmware updater is built from the device row's address and credentials, as the
            // dialog does.
            QAvtechFWUpdate.FWUpdate fw = new QAvtechFWUpdate.FWUpdate(gate.DeviceIp, gate.DevicePort, gate.DeviceUsername, gate.DevicePassword);
            Assert.Equal("1.2.3", fw.GetVersion());

            string file = Path.GetTempFileName();
            // The firmware file is 200000 zero bytes, which the recorder counts on receipt.
            File.WriteAllBytes(file, new byte[200000]);
            int percent = 0;
            // The callback keeps the last percent reported; the upgrade must end at 100 with every
            // byte received by the recorder.
            Assert.True(fw.Upgrade(file, p => percent = p));
            Assert.Equal(100, percent);
            Assert.Equal(200000, recorder.FirmwareSize);
            File.Delete(file);
        }
    }
}
