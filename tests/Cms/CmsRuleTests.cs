// The rules and error paths that the CMS's data jobs rest on
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using StandIns;
using VMS;
using Xunit;
using static CmsJobTests;

/// <summary>
/// Each test builds its Controller with NewController and seeds cameras with InsertCamera, then
/// checks one rule by its return value, by the Controller's lists or by a count read straight from
/// the database.
/// </summary>
public class CmsRuleTests
{
    [Theory]
    [InlineData("192.168.1.10", true)]
    [InlineData("0.0.0.0", true)]
    [InlineData("255.255.255.255", true)]
    [InlineData("256.1.1.1", false)]
    [InlineData("1.2.3", false)]
    [InlineData("01.2.3.4", false)]
    [InlineData("cam.example.com", false)]
    public void IpAddressMustBeFourNumbersUpTo255(string ip, bool isValid)
    {
        Assert.Equal(isValid, NewController().IsValidIpAddress(ip));
    }

    [Theory]
    [InlineData("cam.example.com", true)]
    [InlineData("nvr-1.local", true)]
    [InlineData("999.1.1.1", false)]
    [InlineData("-cam.example.com", false)]
    [InlineData("cam..example.com", false)]
    [InlineData("", false)]
    public void DomainNameMustBeHostLabelsEndingInANameNotANumber(string name, bool isValid)
    {
        Assert.Equal(isValid, NewController().IsValidDomainName(name));
    }

    [Theory]
    [InlineData("1", true)]
    [InlineData("65535", true)]
    [InlineData("0", false)]
    [InlineData("65536", false)]
    [InlineData("-80", false)]
    [InlineData("8o", false)]
    [InlineData("", false)]
    public void PortMustBeFrom1To65535(string port, bool isValid)
    {
        // Only plain digits count, so "8o" and "-80" fail, and the value must fall from 1 to
        // 65535, which "0" and "65536" do not.
        Assert.Equal(isValid, NewController().IsValidPort(port));
    }

    [Theory]
    [InlineData("joe@example.com", true)]
    [InlineData(" joe@example.com ", true)]
    [InlineData("joe@example", false)]
    [InlineData("joe.example.com", false)]
    [InlineData("jo e@example.com", false)]
    public void EmailNeedsOneAtAndADomain(string email, bool isValid)
    {
        // Spaces around the address are accepted but one inside it is not, and a domain without a
        // dot fails.
        Assert.Equal(isValid, NewController().IsValidEmail(email));
    }

    [Theory]
    [InlineData("Front door", true)]
    [InlineData("Caméra 1", true)]
    [InlineData("  ", false)]
    [InlineData("a/b", false)]
    [InlineData("what?", false)]
    public void NamesAreNotBlankAndHoldNoFileNameCharacter(string name, bool isValid)
    {
        // "Caméra 1" shows that non-ASCII letters pass, and a name of spaces only fails like one
        // holding '/' or '?'.
        Assert.Equal(isValid, NewController().ValidateTextInput(name));
    }

    [Fact]
    public void NamesOfUsersGroupsAndDevicesAreUnique()
    {
        Controller controller = NewController();
        InsertCamera(1, "Door");
        Assert.False(controller.IsDeviceNameUnique("Door"));
        Assert.True(controller.IsDeviceNameUnique("Door 2"));
        // Address uniqueness is checked on the address and port together, so the same address on
        // port 81 is still free.
        Assert.False(controller.IsIPAddressUnique("192.0.2.1", "80"));
        Assert.True(controller.IsIPAddressUnique("192.0.2.1", "81"));

        // Checked for id "0" the name admin is taken, and checked for the admin's own id it is
        // free.
        Assert.False(controller.IsUserNameUnique("0", "admin"));
        Assert.True(controller.IsUserNameUnique(Admin, "admin"));   // the user's own name, when he is edited

        // The group list must be loaded first, because the group name check reads it; group 1
        // keeps its own name "User".
        controller.LoadUserGroupList();
        Assert.False(controller.IsUserGroupNameUnique("0", "User"));
        Assert.True(controller.IsUserGroupNameUnique("1", "User"));
    }

    [Fact]
    public void DeviceTableShowsOnlyTheDevicesTheUserHasPermissionsOn()
    {
        Controller controller = NewController();
        InsertCamera(1, "Door");
        InsertCamera(2, "Yard", live: "0");
        InsertCamera(3, "Hall", userId: "2");

        controller.LoadDeviceList("", Admin);
        // Camera 3 belongs to user "2", so it is left out of the Admin's list; camera 2 with live
        // "0" is still listed.
        Assert.Equal(new[] { "1", "2" }, controller.ListDevice.Select(d => d.DeviceId));
        Assert.True(controller.IsThisUserAllowedAnyDevice(Admin, "live"));
        Assert.True(controller.IsThisUserAllowedAnyDevice("2", "live"));
        Assert.False(controller.IsThisUserAllowedAnyDevice("9", "playback"));

        // With "2,3" the group holds no device the Admin may use; adding camera 1 turns the answer
        // to false, and an empty list also gives true.
        Assert.True(controller.IsThisUserNotAllowedAnyDeviceInGroup(Admin, new Group("1", "G", "2,3", "4")));
        Assert.False(controller.IsThisUserNotAllowedAnyDeviceInGroup(Admin, new Group("1", "G", "2,1", "4")));
        Assert.True(controller.IsThisUserNotAllowedAnyDeviceInGroup(Admin, new Group("1", "G", "", "4")));
    }

    [Fact]
    public void OnlyHigherLevelsDeleteUsersAndTheAdministratorsStay()
    {
        Controller controller = NewController();
        // Joe is saved into group "2", so the level 2 deleter below is refused and only level 3
        // succeeds.
        controller.SaveUserSettings(Admin, "0", "joe", "pw", "2", "Joe", 0);
        string joe = TestDatabase.Scalar("SELECT user_controller_id FROM privilege_controller_user WHERE clerk_card_id = 'joe'");

        Assert.False(controller.DeleteUser("1", joe));
        Assert.False(controller.DeleteUser("2", joe));   // a level 2 only deletes users of group 1
        Assert.True(controller.DeleteUser("3", joe));
        Assert.Equal("0", TestDatabase.Scalar("SELECT COUNT(*) FROM privilege_controller_user WHERE clerk_card_id = 'joe'"));

        controller.LoadUserGroupList();
        // Deleting group 4 is refused, and the admin user is still there afterwards.
        Assert.False(controller.DeleteUserGroup("4", controller.ListUserGroup.Find(g => g.GroupId == "4")));
        Assert.Equal("1", TestDatabase.Scalar("SELECT COUNT(*) FROM privilege_controller_user WHERE clerk_card_id = 'admin'"));
    }

    [Fact]
    public void LayoutPagesPastTheFirstShowTheNextDevicesAndThenNothing()
    {
        Controller controller = NewController();
        for (int id = 1; id <= 5; id++)
            InsertCamera(id, "Cam" + id);
        controller.LoadDeviceList("", Admin);
        // Nine positions get five devices in list order, and "0" fills the four left over.
        controller.AddToLive(9, 1, controller.ListDevice, new List<Device>(), new List<Device>(), Admin, new Hashtable(), new Hashtable(), -1);
        Assert.Equal(new[] { "1", "2", "3", "4", "5", "0", "0", "0", "0" }, controller.ListLiveId);
        controller.LoadLayoutMembers(Admin);
        Assert.Equal(5, controller.ListLayoutMembers.Count);

        // Page n of size 4 takes layout members 4(n−1)+1 to 4n: page 2 shows device 5 and three
        // "0"s, and page 3 shows only "0"s with ListLive empty.
        Assert.Equal(4, controller.LoadLiveList(4, 1, Admin));
        Assert.Equal(new[] { "1", "2", "3", "4" }, controller.ListLiveId);
        controller.LoadLiveList(4, 2, Admin);
        Assert.Equal(new[] { "5", "0", "0", "0" }, controller.ListLiveId);
        controller.LoadLiveList(4, 3, Admin);
        Assert.Equal(new[] { "0", "0", "0", "0" }, controller.ListLiveId);
        Assert.Empty(controller.ListLive);
    }

    [Fact]
    public void BigLayoutsReportThePositionsTheyFilled()
    {
        Controller controller = NewController();
        for (int id = 1; id <= 3; id++)
            InsertCamera(id, "Cam" + id);
        controller.LoadDeviceList("", Admin);

        // Device 1 is passed in the second list and does not take a position, so devices 2 and 3
        // go to positions 0 and 1, while ListLiveId still has all 48 entries.
        Dictionary<int, string> added = controller.AddToBigLive(48, controller.ListDevice, new List<Device> { controller.ListDevice[0] }, new List<Device>(), Admin);
        Assert.Equal(new Dictionary<int, string> { { 0, "2" }, { 1, "3" } }, added);
        Assert.Equal(48, controller.ListLiveId.Count);
        // Calling again with devices 2 and 3, which the first call already placed, returns no
        // positions.
        Assert.Empty(controller.AddToBigLive(48, controller.ListDevice.Skip(1).ToList(), new List<Device>(), new List<Device>(), Admin));
    }

    [Fact]
    public void VideoLossMaskGivesOneBitAChannelLowestFirst()
    {
        Controller controller = NewController();
        // Each hex digit becomes bits with the lowest first: 5 is 0101 in binary and reads "1010";
        // 0x80 sets only bit 7, so the last of eight characters is "1".
        Assert.Equal("1010", controller.HexToBin("5", 4));
        Assert.Equal("00000001", controller.HexToBin("0x80", 8));
        Assert.Equal("000", controller.HexToBin("0", 3));
    }

    [Fact]
    public void DevicesInThisMachinesSubnetAreTold()
    {
        Controller controller = NewController();
        // A loopback address counts as this machine's subnet, and text that is not an address
        // gives false rather than an error.
        Assert.True(controller.IsDeviceInSameSubnets("127.0.0.9"));
        Assert.False(controller.IsDeviceInSameSubnets("not an address"));
    }

    [Fact]
    public void UnreachableDeviceIsNotAddedAndNotEdited()
    {
        Controller controller = NewController();
        // Nothing listens on a free port, so adding the device gives "-1", editing it gives 0, and
        // no device row is written.
        int port = FreePort();
        Assert.Equal("-1", AddDevice(controller, port, "Gone"));
        Assert.Equal(0, controller.EditScannedDevice("127.0.0.1", port.ToString(), "127.0.0.1", "81", "", "", "", "", "admin", "admin", false));
        Assert.Equal("0", TestDatabase.Scalar("SELECT COUNT(*) FROM privilege_device"));
    }

    [Fact]
    public void DevicesPastTheMaximumAreRefused()
    {
        Controller controller = NewController();
        InsertCamera(1, "Door");
        using (Recorder recorder = new Recorder())
        {
            // The recorder answers, so the "-2" comes only from the limit of one device, which
            // camera 1 already fills.
            Assert.Equal("-2", AddDevice(controller, recorder.Port, "Gate", maxDevices: 1));
        }
        Assert.Equal("1", TestDatabase.Scalar("SELECT COUNT(*) FROM privilege_device"));
    }

    [Fact]
    public void LicenseServerRefusalActivatesNothing()
    {
        Controller controller = NewController();
        using (LicenseServer server = new LicenseServer())
        {
            TestDatabase.Execute($"UPDATE system_config SET vendor_url = '{server.Url}'");
            // The request code does not depend on the letter case of the email.
            string code = controller.GenerateRequestCode("Joe@Example.com");
            Assert.Equal(code, controller.GenerateRequestCode("joe@example.com"));
            // When the license server refuses, the calls return -1 or false, and the version check
            // returns "cannot connect".
            Assert.Equal(-1, controller.SendRequestCode(code, "joe@example.com"));
            Assert.Equal(-1, controller.CheckLicenseCode("ABCDE-12345", "joe@example.com"));
            Assert.False(controller.SendOnlineStatus(true));
            Assert.Equal("cannot connect", controller.CompareCMSVersion());
        }
        // The CMS counts as activated only by the act file, written when the server confirms; a fresh install has none
        Assert.False(File.Exists(Path.Combine(TestDatabase.Folder, "act")));
    }

    [Fact]
    public void ImportBringsOnlySettingsAndLeavesThisMachinesLicenceState()
    {
        Controller controller = NewController();
        string dir = Directory.CreateDirectory(Path.Combine(TestDatabase.Folder, "export")).FullName;
        // The exported zip gets an "act" entry and an entry whose name leads out of the folder,
        // and import must write neither of them.
        string zip = controller.ExportSettings(dir);
        using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Update))
        {
            archive.CreateEntry("act");
            archive.CreateEntry("../Language_X.csv");
        }

        // The validate date and vendor URL are set before the import, so the asserts below show
        // that the import changed neither.
        controller.SetValidateDateTime();
        string begin = TestDatabase.Scalar("SELECT validate_date FROM system_config");
        TestDatabase.Execute("UPDATE system_config SET vendor_url = 'http://127.0.0.1:1'");
        controller.ImportSettings(zip);
        Assert.Equal(begin, TestDatabase.Scalar("SELECT validate_date FROM system_config"));
        Assert.Equal("http://127.0.0.1:1", TestDatabase.Scalar("SELECT vendor_url FROM system_config"));
        Assert.False(File.Exists(Path.Combine(TestDatabase.Folder, "act")));
        Assert.False(File.Exists(Path.Combine(TestDatabase.Folder, "..", "Language_X.csv")));
        File.Delete(zip);
    }

    [Fact]
    public void PlusPreviewBeginsOnceAndTheClockCannotGoBack()
    {
        Controller controller = NewController();
        int offline;
        // Before any call to SetValidateDateTime the date reads as DateTime.MinValue.
        Assert.Equal(System.DateTime.MinValue, controller.GetValidateDateTime(out offline));

        controller.SetValidateDateTime();
        System.DateTime begin = controller.GetValidateDateTime(out offline);
        Assert.Equal(0, offline);
        TestDatabase.Execute("UPDATE system_config SET validate_date = '2001-01-01 00:00:00'");
        // A second SetValidateDateTime keeps the stored 2001 date instead of moving it to now.
        controller.SetValidateDateTime();
        Assert.Equal(new System.DateTime(2001, 1, 1), controller.GetValidateDateTime(out offline));

        // A stored date later than the clock gives offline 31, and the first begin time lies
        // within the last minute.
        TestDatabase.Execute("UPDATE system_config SET validate_date = '2999-01-01 00:00:00'");
        controller.GetValidateDateTime(out offline);
        Assert.Equal(31, offline);
        Assert.True((System.DateTime.Now - begin).TotalMinutes < 1);
    }
}
