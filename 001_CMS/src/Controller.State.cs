/*
 * Holds the Controller's shared state and its login, settings and export work, all through two
 * data accesses: DA on the configured database and DALite on the program's own SQLite file. The
 * constructor fills DictLiveTemplate and StrDeviceSQL before anything else runs, and the live,
 * group and event methods rely on these. The lists and dictionaries here are the caches those
 * methods fill and read, for example ListDevice for finding a device by id. Login checks a name
 * against privilege_controller_user, or against Windows for Windows accounts. It answers with an
 * XML document and also sets StrLang and the EZ account fields. Export zips the settings files
 * from the program folder, and import puts them back while keeping this machine's licence columns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using DataAccessLibrary;
using Ionic.Zip;

namespace VMS
{
    /// <summary>
    /// The languages that the CMS offers: one Language_X.csv each in the program's folder.
    /// </summary>
    public class VmsLanguage
    {
        /// <summary>
        /// Filled by GetAllLanguages; it holds no name twice, since AddItem checks it first.
        /// </summary>
        public ObservableCollection<string> LanguageList = new ObservableCollection<string>();
        /// <summary>
        /// The name AddItem adds next; callers set this before each call.
        /// </summary>
        public string ItemToAdd;

        /// <summary>
        /// Adds ItemToAdd only if it is not in the list yet, so a language in both the database and
        /// a csv file shows once.
        /// </summary>
        public void AddItem()
        {
            if (!LanguageList.Contains(ItemToAdd))
                LanguageList.Add(ItemToAdd);
        }
    }

    public partial class Controller
    {
        #region State
        /// <summary>
        /// The main database, of the class given to the constructor; all user, device, layout and
        /// event queries go here.
        /// </summary>
        public DataAccess DA;
        public DataAccess DALite;               // the program's own SQLite file, whatever the database class
        /// <summary>
        /// The database class the constructor got; whether it contains "MySQL" decides StrSqlOr.
        /// </summary>
        public string StrDBClass;
        public string StrSqlOr;                 // "INSERT {0} IGNORE": "OR" on SQLite, nothing on MySQL
        public string StrDeviceSQL;             // the devices that user {0} has permissions on, "AND ..." may follow

        /// <summary>
        /// Every device loaded; the live and group methods look devices up here by DeviceId and
        /// skip ids it lacks.
        /// </summary>
        public List<Device> ListDevice = new List<Device>();
        public List<Device> ListDevicePerms = new List<Device>();
        /// <summary>
        /// The distinct devices of the loaded live page, in position order, filled by LoadLiveList.
        /// </summary>
        public List<Device> ListLive = new List<Device>();
        /// <summary>
        /// One id per position of the loaded live page, "0" where empty; FillLive writes into it
        /// and SetLiveIds saves it.
        /// </summary>
        public List<string> ListLiveId = new List<string>();
        /// <summary>
        /// The user's live devices over all pages, filled by LoadLayoutMembers.
        /// </summary>
        public List<Device> ListLayoutMembers = new List<Device>();
        /// <summary>
        /// The current group's devices with live permission, filled by LoadGroupMembers.
        /// </summary>
        public List<Device> ListGroupMember = new List<Device>();
        public List<Group> ListGroup = new List<Group>();
        public List<FolderGroup> ListFolderGroup = new List<FolderGroup>();
        public List<User> ListUser = new List<User>();
        public List<UserGroup> ListUserGroup = new List<UserGroup>();
        public List<ScannedDevice> ListScannedDevice = new List<ScannedDevice>();
        public List<string> ListPresets = new List<string>();
        public List<int> ListChannel = new List<int>();
        public List<string> ListEnabledId = new List<string>();
        /// <summary>
        /// Newest first, at most MAX_EVENTS long once LoadEventList or GetNewEvents has run.
        /// </summary>
        public List<Event> ListEvent = new List<Event>();
        /// <summary>
        /// Processes that Kill3rdParty stops and then forgets.
        /// </summary>
        public List<Process> List3rdPartyProcess = new List<Process>();

        public Dictionary<string, Proxy> DictProxy = new Dictionary<string, Proxy>();
        public Dictionary<string, bool> DictIsExpanded = new Dictionary<string, bool>();
        /// <summary>
        /// Device id to recording status, as the last GetAllRecData read it from the record server.
        /// </summary>
        public Dictionary<string, string> DictRecStats = new Dictionary<string, string>();
        public Dictionary<string, bool> DictPartitionOverwrite = new Dictionary<string, bool>();
        /// <summary>
        /// Layout id to its empty layout: one "0" per channel, joined by commas; built in the
        /// constructor, used when a user has no row for a layout.
        /// </summary>
        public Dictionary<int, string> DictLiveTemplate = new Dictionary<int, string>();

        /// <summary>
        /// The record server's address and port, which GetAllRecData passes to RecordCGI.
        /// </summary>
        public string StrRemoteRecordIp = "127.0.0.1";
        public string StrRemoteRecordPort = "";
        public string StrRecDir = @"C:\Record\";
        public string StrSnapshotDir = "";
        public string StrRootPath;
        /// <summary>
        /// Set by Login and SetLanguage; "English" when the user has none saved.
        /// </summary>
        public string StrLang = "English";
        public VmsLanguage vmsLang = new VmsLanguage();
        public string StrCompany = "";
        public string StrAd = "";
        public ImageSource ImageLogo;
        public ImageSource ImageAd;
        public int IMaxRecord = 64;
        public int ISocketPort = 11000;        // the port the other CMS clients take pushed events on
        public bool IsAllInOne;
        /// <summary>
        /// Set by Login from the user's row and by SetEZAccount.
        /// </summary>
        public string EZUsername = "";
        public string EZPassword = "";
        #endregion

        // The layouts of the live view and their channels (40, 60, 90, 160, 240: 4 to 24 channels on several displays)
        static readonly int[] ArrLayoutChannels = { 1, 1, 4, 4, 6, 6, 8, 8, 9, 9, 12, 12, 13, 13, 16, 16, 20, 20, 24, 24, 25, 25, 32, 32, 36, 36,
                                                    40, 4, 60, 6, 90, 9, 160, 16, 240, 24, 48, 48, 64, 64 };

        /// <summary>
        /// Builds the state in order: data accesses, SQL flavour, root path, layout templates,
        /// device query, and last the record server address.
        /// </summary>
        public Controller(string strDBClass)
        {
            StrDBClass = strDBClass;
            DA = new DataAccess(strDBClass, "");
            DALite = new DataAccess("SQLite", "");
            // Any class name without "MySQL" gets "OR", giving "INSERT OR IGNORE" in place of
            // MySQL's "INSERT IGNORE".
            StrSqlOr = strDBClass.Contains("MySQL") ? "" : "OR";
            // Trailing separators are trimmed so that folder and file names can be joined to it by
            // Path methods.
            StrRootPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');

            // ArrLayoutChannels is read in pairs, layout id then channel count. For example, i = 2
            // gives DictLiveTemplate[4] = "0,0,0,0", and the pair 40, 4 gives layout 40 four empty
            // channels as well.
            for (int i = 0; i < ArrLayoutChannels.Length; i += 2)
                DictLiveTemplate[ArrLayoutChannels[i]] = string.Join(",", Enumerable.Repeat("0", ArrLayoutChannels[i + 1]));

            // A format string: {0} is the user id, already inside quotes. parent_id is the
            // smallest DeviceId sharing the device's source IP and port on channel '/ch0', and
            // parent_model is the smallest device_info among those. The text ends in "WHERE ... "
            // with a space, so a condition can be appended directly.
            StrDeviceSQL =
                "SELECT PD.device_id, PD.device_name, PD.device_group_id, PD.device_info, PD.status, PD.is_multicast, PD.is_allinone, PD.device_channels, " +
                "PD.device_args, PD.device_path, PD.dvrch_group_id, PD.mapping_ch_id, PDG.is_NVR, PDG.is_DVR, PDG.is_PTZ, PDG2.is_PTZ AS is_PTZ_direct, " +
                "AVM.SourceIp, AVM.SourcePort, AVM.SourceCh, AVM.SourceUserId, AVM.SourceUserPw, AVM.StreamingState, PDCD.SourcePort AS direct_port, " +
                "(SELECT MIN(P.DeviceId) FROM avmediaserver AS P WHERE P.SourceIp = AVM.SourceIp AND P.SourcePort = AVM.SourcePort AND P.SourceCh = '/ch0') AS parent_id, " +
                "(SELECT MIN(X.device_info) FROM privilege_device AS X JOIN avmediaserver AS Y ON X.device_id = Y.DeviceId WHERE Y.SourceIp = AVM.SourceIp AND Y.SourcePort = AVM.SourcePort AND Y.SourceCh = '/ch0') AS parent_model, " +
                "RI.device_id AS rec_device_id, PDA.live_format, PUDP.live, PUDP.playback, PUDP.backup, PUDP.record " +
                "FROM privilege_device AS PD " +
                "JOIN avmediaserver AS AVM ON AVM.DeviceId = PD.device_id " +
                "JOIN privilege_user_device_permission AS PUDP ON PUDP.deviceId = PD.device_id AND PUDP.userId = '{0}' " +
                "LEFT JOIN privilege_device_group AS PDG ON PDG.device_group_id = PD.device_group_id " +
                "LEFT JOIN privilege_device_additional AS PDA ON PDA.device_id = PD.device_id " +
                "LEFT JOIN privilege_device_camera_direct AS PDCD ON PDCD.DeviceId = PD.device_id " +
                "LEFT JOIN privilege_device_group AS PDG2 ON PDG2.device_group_id = PDCD.device_group_id " +
                "LEFT JOIN record_info AS RI ON RI.device_id = PD.device_id " +
                "WHERE AVM.FlagEnabled = 1 ";
            GetRemoteRecordIpPort();   // where CMS Record, the record server, listens
        }

        #region Login
        /// <summary>
        /// The Win32 logon call, used only to test a Windows password; the token it returns is not
        /// used.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        /// <summary>
        /// Checks a login; the answer's &lt;login&gt; is empty when it fails. A Windows account logs in with its Windows password.
        /// </summary>
        public XmlDocument Login(string username, string password, bool isAutoLogin)
        {
            // Looks the user up by clerk_card_id, the login name, with the group's rights and the
            // display language; only the first row counts.
            string strSql = string.Format("SELECT U.user_controller_id, U.user_nickname, U.user_password, U.is_windows_account, U.loginprompt, U.layout_pos, " +
                "U.ez_username, U.ez_password, G.group_level, G.group_allowed_module, G.camera_permissions, D.language_vms " +
                "FROM privilege_controller_user AS U LEFT JOIN privilege_group AS G ON U.user_group_id = G.group_id " +
                "LEFT JOIN display_config AS D ON D.user_id = U.user_controller_id WHERE U.clerk_card_id = '{0}'", EscapeSqlText(username));
            DataTable dt = DA.GetInfoData(strSql).Tables[0];

            XmlDocument xmlDoc = new XmlDocument();
            XmlElement root = xmlDoc.CreateElement("user");
            xmlDoc.AppendChild(root);
            // Stays "" for an unknown name or a wrong password, and this is what the caller sees
            // in <login>.
            string strLogin = "";
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                // Windows accounts are checked by Windows and never against user_password; a blank
                // password gets the marker "windows_blank_password" and no check.
                if (dr["is_windows_account"].ToString() == "1")
                {
                    if (password == "")
                        strLogin = "windows_blank_password";
                    else if (IsWindowsPassword(username, password))
                        strLogin = username;
                }
                else if (dr["user_password"].ToString() == password)
                {
                    strLogin = username;
                }

                // Only a real login fills in the user's details; the blank-password marker goes
                // back in <login> with nothing else.
                if (strLogin != "" && strLogin != "windows_blank_password")
                {
                    string strModules = dr["group_allowed_module"].ToString();
                    // Padding makes the four Substring calls below always valid: "11" becomes
                    // "1100" and "" becomes "0000", and characters past the fourth are ignored.
                    string strPerms = dr["camera_permissions"].ToString().PadRight(4, '0');
                    string strLanguage = dr["language_vms"].ToString();
                    AddXmlNode(root, "userId", dr["user_controller_id"].ToString());
                    AddXmlNode(root, "userName", dr["user_nickname"].ToString());
                    AddXmlNode(root, "userLv", dr["group_level"].ToString());
                    // A substring test: "all" anywhere grants all four modules, so
                    // "addDevice,changePassword" gives addDevice 1, deviceWeb 0, addMember 0,
                    // changePassword 1.
                    foreach (string strModule in new[] { "addDevice", "deviceWeb", "addMember", "changePassword" })
                        AddXmlNode(root, strModule, strModules.Contains("all") || strModules.Contains(strModule) ? "1" : "0");
                    AddXmlNode(root, "live", strPerms.Substring(0, 1));
                    AddXmlNode(root, "playback", strPerms.Substring(1, 1));
                    AddXmlNode(root, "backup", strPerms.Substring(2, 1));
                    AddXmlNode(root, "record", strPerms.Substring(3, 1));
                    AddXmlNode(root, "isWindows", dr["is_windows_account"].ToString());
                    AddXmlNode(root, "layoutPos", dr["layout_pos"].ToString());
                    AddXmlNode(root, "language", strLanguage == "" ? "English" : strLanguage);
                    AddXmlNode(root, "ezUsername", dr["ez_username"].ToString());
                    AddXmlNode(root, "ezPassword", dr["ez_password"].ToString());
                    AddXmlNode(root, "loginPrompt", dr["loginprompt"].ToString());
                    // Kept in the Controller as well as in the answer, for the rest of the
                    // session.
                    StrLang = strLanguage == "" ? "English" : strLanguage;
                    EZUsername = dr["ez_username"].ToString();
                    EZPassword = dr["ez_password"].ToString();

                    // First clears auto_login for every user, then sets it for this user only if
                    // asked, so after a login at most this account logs in by itself.
                    List<string> listSql = new List<string>();
                    listSql.Add("UPDATE privilege_controller_user SET auto_login = 0");
                    if (isAutoLogin)
                        listSql.Add("UPDATE privilege_controller_user SET auto_login = 1 WHERE user_controller_id = " + dr["user_controller_id"]);
                    DA.UpdateBatchInfoData(listSql);
                }
            }
            // Added last, and also when no user matched, so the answer always has a <login> node.
            AddXmlNode(root, "login", strLogin);
            return xmlDoc;
        }

        /// <summary>
        /// The node is created by the parent's own document, as AppendChild requires.
        /// </summary>
        static void AddXmlNode(XmlElement parent, string name, string value)
        {
            XmlElement node = parent.OwnerDocument.CreateElement(name);
            node.InnerText = value;
            parent.AppendChild(node);
        }

        /// <summary>
        /// Any exception from the native call counts as a failed check instead of ending the login.
        /// </summary>
        static bool IsWindowsPassword(string username, string password)
        {
            try
            {
                IntPtr token;
                // "." names the local machine; 2 and 0 are the interactive logon type and the
                // default provider.
                return LogonUser(username, ".", password, 2, 0, out token);
            }
            catch (Exception ex)
            {
                Debug.WriteLine("EXCEPTION IN IsWindowsPassword: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The account that logs in by itself at start ({"", ""} if none).
        /// </summary>
        public string[] GetAutoLogin()
        {
            // Same name as the bool overload below, which takes a user id and tells whether that
            // user has auto-login set.
            return GetLoginWhere("auto_login = 1");
        }

        // The name and password of the first user that the condition names ({"", ""} if none)
        string[] GetLoginWhere(string strWhere)
        {
            // strWhere goes into the SQL as it is; both callers pass fixed conditions. With
            // several matches, the first row the database returns wins.
            DataTable dt = DA.GetInfoData("SELECT clerk_card_id, user_password FROM privilege_controller_user WHERE " + strWhere).Tables[0];
            if (dt.Rows.Count == 0)
                return new string[] { "", "" };
            return new string[] { dt.Rows[0]["clerk_card_id"].ToString(), dt.Rows[0]["user_password"].ToString() };
        }

        public bool GetAutoLogin(string userId)
        {
            string strSql = "SELECT auto_login FROM privilege_controller_user WHERE user_controller_id = " + ToNumericLiteral(userId);
            DataTable dt = DA.GetInfoData(strSql).Tables[0];
            return dt.Rows.Count > 0 && dt.Rows[0][0].ToString() == "1";
        }

        /// <summary>
        /// The user's account logs in by itself at start (it alone), or no longer.
        /// </summary>
        public void SetAutoLogin(string userId, bool isAutoLogin)
        {
            // Clears every user only when turning auto-login on; turning it off touches this user
            // alone.
            List<string> listSql = new List<string>();
            if (isAutoLogin)
                listSql.Add("UPDATE privilege_controller_user SET auto_login = 0");
            listSql.Add(string.Format("UPDATE privilege_controller_user SET auto_login = {0} WHERE user_controller_id = {1}", isAutoLogin ? 1 : 0, ToNumericLiteral(userId)));
            DA.UpdateBatchInfoData(listSql);
        }

        /// <summary>
        /// The default administrator's login as long as its password was never changed ({"", ""} after that).
        /// </summary>
        public string[] GetDefaultLogin()
        {
            return GetLoginWhere("user_special_handle = 1 AND loginprompt = 0");
        }

        public void UpdateUserPassword(string userId, string password)
        {
            string strSql = string.Format("UPDATE privilege_controller_user SET user_password = '{0}' WHERE user_controller_id = {1}",
                EscapeSqlText(password), ToNumericLiteral(userId));
            DA.UpdateInfoData(strSql);
        }

        /// <summary>
        /// Gives each Windows account of this machine a CMS account (lowest user group) that logs in with its Windows password.
        /// </summary>
        public void SyncWindowsUsers()
        {
            // If the Windows account list can't be read, the current user's name stands in as the
            // only account.
            List<string> listName;
            try
            {
                listName = GetWindowsUserNames();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("EXCEPTION IN SyncWindowsUsers: " + ex.Message);
                listName = new List<string> { Environment.UserName };
            }

            // An aggregate always gives one row, so Rows[0] is there, although its value may be
            // empty when privilege_group has no rows.
            string strGroupId = DA.GetInfoData("SELECT MIN(group_id) FROM privilege_group").Tables[0].Rows[0][0].ToString();
            foreach (string strName in listName)
            {
                if (IsUserNameUnique("0", strName))
                    SaveUserSettings("0", "0", strName, "", strGroupId, strName, 1);
            }
        }

        /// <summary>
        /// Keeping System.Management in its own non-inlined method means a failure to load it is
        /// raised inside the try of SyncWindowsUsers, where it is caught.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static List<string> GetWindowsUserNames()
        {
            List<string> listName = new List<string>();
            // Only local accounts that are enabled.
            using (System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(
                "SELECT Name FROM Win32_UserAccount WHERE LocalAccount = True AND Disabled = False"))
            {
                foreach (System.Management.ManagementBaseObject account in searcher.Get())
                    listName.Add(account["Name"].ToString());
            }
            return listName;
        }
        #endregion

        #region Settings
        /// <summary>
        /// The logo, company name and advertisement of this build (table cms_logo).
        /// </summary>
        public void LoadLogo()
        {
            // With no cms_logo row, the logo, name and advertisement keep their earlier values.
            DataTable dt = DA.GetInfoData("SELECT logo, name, ad_url, ad FROM cms_logo").Tables[0];
            if (dt.Rows.Count == 0)
                return;
            DataRow dr = dt.Rows[0];
            StrCompany = dr["name"].ToString();
            StrAd = dr["ad_url"].ToString();
            ImageLogo = LoadImage(dr["logo"]);
            ImageAd = LoadImage(dr["ad"]);
        }

        /// <summary>
        /// Gives null for DBNull, for a value that is not a byte array, and for an empty array.
        /// </summary>
        static ImageSource LoadImage(object data)
        {
            byte[] bytes = data as byte[];
            if (bytes == null || bytes.Length == 0)
                return null;
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            // OnLoad reads the whole stream at EndInit, so the image doesn't depend on the
            // MemoryStream afterwards.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = new MemoryStream(bytes);
            image.EndInit();
            // A frozen image can be used from threads other than the one that made it.
            image.Freeze();
            return image;
        }

        public string GetVersion()
        {
            // Major.minor.build of this assembly, e.g. "1.2.3"; the revision is dropped.
            return Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
        }

        /// <summary>
        /// The languages: the database's list and the Language_X.csv files of the program's folder.
        /// </summary>
        public void GetAllLanguages()
        {
            // Database names come first, then file names; AddItem drops the second copy of a name.
            vmsLang.LanguageList.Clear();
            DataTable dt = DA.GetInfoData("SELECT language_name FROM languages ORDER BY language_id").Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                vmsLang.ItemToAdd = dr["language_name"].ToString();
                vmsLang.AddItem();
            }
            foreach (string strFile in Directory.GetFiles(StrRootPath, "Language_*.csv"))
            {
                // "Language_French.csv" gives "French".
                vmsLang.ItemToAdd = Path.GetFileNameWithoutExtension(strFile).Substring("Language_".Length);
                vmsLang.AddItem();
            }
        }

        public void SetLanguage(string language, string userId)
        {
            StrLang = language;
            if (string.IsNullOrEmpty(userId)) return;   // no user logged in yet: nothing to save
            string strSql = string.Format("UPDATE display_config SET language_vms = '{0}' WHERE user_id = {1}", EscapeSqlText(language), ToNumericLiteral(userId));
            DA.UpdateInfoData(strSql);
        }

        /// <summary>
        /// Adds a language to the list; false if it is there already.
        /// </summary>
        public bool SaveLanguage(string language)
        {
            // Checks first and then inserts, so an existing name returns false before any insert.
            string strSql = string.Format("SELECT COUNT(*) FROM languages WHERE language_name = '{0}'", EscapeSqlText(language));
            if (DA.GetInfoData(strSql).Tables[0].Rows[0][0].ToString() != "0")
                return false;
            strSql = string.Format("INSERT INTO languages (language_name) VALUES ('{0}')", EscapeSqlText(language));
            // True when AddInfoData reports more than zero.
            return DA.AddInfoData(strSql) > 0;
        }

        /// <summary>
        /// { video mode, 1 if live streams come through the media server, 1 if video is decoded in software }
        /// </summary>
        public int[] GetVideoSetting()
        {
            // Read from DALite, so each machine keeps its own setting; with no row, all three
            // values are 0.
            DataTable dt = DALite.GetInfoData("SELECT video_mode, is_media_server, is_software_decoding FROM system_config").Tables[0];
            int[] arr = new int[3];
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < arr.Length; i++)
                    arr[i] = Convert.ToInt32(dt.Rows[0][i]);
            }
            return arr;
        }

        /// <summary>
        /// The video setting that the CMS reads when it starts (see GetVideoSetting).
        /// </summary>
        public void SetVideoSetting(int[] arr)
        {
            // arr needs at least three entries, in the order GetVideoSetting returns them; every
            // row of system_config is updated.
            DALite.UpdateInfoData(string.Format("UPDATE system_config SET video_mode = {0}, is_media_server = {1}, is_software_decoding = {2}", arr[0], arr[1], arr[2]));
        }

        public void GetSnapshotDir()
        {
            // With no row or an empty path, the user's Pictures folder is used.
            DataTable dt = DA.GetInfoData("SELECT snapshot_path FROM av_recording_info").Tables[0];
            if (dt.Rows.Count > 0)
                StrSnapshotDir = dt.Rows[0]["snapshot_path"].ToString();
            if (StrSnapshotDir == "")
                StrSnapshotDir = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
        }

        public void SetSnapshotDir(string dir)
        {
            StrSnapshotDir = dir;
            DA.UpdateInfoData(string.Format("UPDATE av_recording_info SET snapshot_path = '{0}'", EscapeSqlPath(dir)));
        }

        /// <summary>
        /// The displays the user placed the CMS's windows on: "screen:window,screen:window" ("" for one display).
        /// </summary>
        public string GetMultiDisplay(string userId)
        {
            // "" too when the user has no display_config row.
            DataTable dt = DA.GetInfoData("SELECT content FROM display_config WHERE user_id = " + ToNumericLiteral(userId)).Tables[0];
            return dt.Rows.Count > 0 ? dt.Rows[0]["content"].ToString() : "";
        }

        public void SetMultiDisplay(string content, string userId)
        {
            DA.UpdateInfoData(string.Format("UPDATE display_config SET content = '{0}' WHERE user_id = {1}", EscapeSqlText(content), ToNumericLiteral(userId)));
        }

        public bool GetTutorStatus(string userId)
        {
            // True only when the row exists and showtutorial is 1.
            DataTable dt = DA.GetInfoData("SELECT showtutorial FROM privilege_controller_user WHERE user_controller_id = " + ToNumericLiteral(userId)).Tables[0];
            return dt.Rows.Count > 0 && dt.Rows[0][0].ToString() == "1";
        }

        public void UpdateTutorStatus(int status, string userId)
        {
            DA.UpdateInfoData(string.Format("UPDATE privilege_controller_user SET showtutorial = {0} WHERE user_controller_id = {1}", status, ToNumericLiteral(userId)));
        }

        /// <summary>
        /// The plug-ins (a row each in plugins) and whether each is installed.
        /// </summary>
        public Dictionary<string, bool> GetPlugins()
        {
            // A plug-in named in several rows takes the is_installed value of the last one.
            Dictionary<string, bool> dict = new Dictionary<string, bool>();
            DataTable dt = DA.GetInfoData("SELECT plugin_name, is_installed FROM plugins").Tables[0];
            foreach (DataRow dr in dt.Rows)
                dict[dr["plugin_name"].ToString()] = dr["is_installed"].ToString() == "1";
            return dict;
        }

        /// <summary>
        /// Notes a plug-in as installed, once the vendor's server has activated it.
        /// </summary>
        public void InstallPlugin(string pluginName)
        {
            DA.UpdateInfoData(string.Format("UPDATE plugins SET is_installed = 1 WHERE plugin_name = '{0}'", EscapeSqlText(pluginName)));
        }

        public void SetEZAccount(string username, string password, string userId)
        {
            EZUsername = username;
            EZPassword = password;
            string strSql = string.Format("UPDATE privilege_controller_user SET ez_username = '{0}', ez_password = '{1}' WHERE user_controller_id = {2}",
                EscapeSqlText(username), EscapeSqlText(password), ToNumericLiteral(userId));
            DA.UpdateInfoData(strSql);
        }

        public bool IsEZDeviceExist(string uuid)
        {
            string strSql = string.Format("SELECT COUNT(*) FROM ez_device WHERE uuid = '{0}'", EscapeSqlText(uuid));
            return DA.GetInfoData(strSql).Tables[0].Rows[0][0].ToString() != "0";
        }

        /// <summary>
        /// The model that stands for ACTi cameras (added by their RTSP address).
        /// </summary>
        public int GetACTiID()
        {
            // The model found by name; with no such row the fixed id 9 is returned.
            DataTable dt = DA.GetInfoData("SELECT device_group_id FROM privilege_device_group WHERE device_group_name = 'ACTi'").Tables[0];
            return dt.Rows.Count > 0 ? Convert.ToInt32(dt.Rows[0][0]) : 9;
        }

        // Keeps the database connection in use
        public void KeepAlive()
        {
            DA.GetInfoData("SELECT deviceid FROM selections");
        }

        public void Kill3rdParty()
        {
            // Each process is tried alone, so one that can't be killed doesn't stop the rest;
            // processes that have exited are skipped.
            foreach (Process process in List3rdPartyProcess)
            {
                try
                {
                    if (!process.HasExited)
                        process.Kill();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("EXCEPTION IN Kill3rdParty: " + ex.Message);
                }
            }
            // Cleared even when some kills failed.
            List3rdPartyProcess.Clear();
        }
        #endregion

        #region Export and import
        // What an export holds: the program's database and the settings files beside it, and the language files
        static readonly string[] ArrSettingFiles = { "avm600system.db3", "dbclass", "syncmode", "tpp", "tpl", "sampp", "evmon", "temp", "updateF.txt" };

        /// <summary>
        /// Exact names from ArrSettingFiles, or Language_*.csv. The GetFileName test turns away any
        /// name with a folder in it, so only files directly in the program folder match.
        /// </summary>
        static bool IsSettingFile(string fileName)
        {
            return ArrSettingFiles.Contains(fileName) || (fileName.StartsWith("Language_") && fileName.EndsWith(".csv") && Path.GetFileName(fileName) == fileName);
        }

        /// <summary>
        /// Zips the settings into the folder; returns the zip file.
        /// </summary>
        public string ExportSettings(string dir)
        {
            // Named by the local time as yyyyMMdd_HHmmss, so exports made at different seconds
            // don't clash.
            string strZip = Path.Combine(dir, string.Format("CMS_{0}.zip", DateTime.Now.ToString("yyyyMMdd_HHmmss")));
            using (ZipFile zip = new ZipFile())
            {
                // Only files directly in the program folder; the empty folder argument puts each
                // at the zip's root, where ImportSettings looks for them.
                foreach (string strFile in Directory.GetFiles(StrRootPath).Where(f => IsSettingFile(Path.GetFileName(f))))
                    zip.AddFile(strFile, "");
                zip.Save(strZip);
            }
            return strZip;
        }

        /// <summary>
        /// Puts an export's settings files in place, and nothing else; the CMS reads them when it starts again.
        /// This machine's licence state (the Plus preview date, the vendor's server) stays as it is.
        /// </summary>
        public void ImportSettings(string zipFile)
        {
            // Read before extracting, because the import may overwrite the program's database that
            // holds them; this needs system_config to have a row.
            DataRow drLicense = DALite.GetInfoData("SELECT validate_date, vendor_url FROM system_config").Tables[0].Rows[0];
            using (ZipFile zip = ZipFile.Read(zipFile))
            {
                foreach (ZipEntry entry in zip)
                {
                    // Every other entry of the zip is left where it is.
                    if (IsSettingFile(entry.FileName))
                        entry.Extract(StrRootPath, ExtractExistingFileAction.OverwriteSilently);
                }
            }
            string strValidateDate = drLicense["validate_date"].ToString();
            // Writes the saved values back into the possibly replaced database; an empty
            // validate_date is stored as NULL, not as an empty string.
            DALite.UpdateInfoData(string.Format("UPDATE system_config SET validate_date = {0}, vendor_url = '{1}'",
                strValidateDate == "" ? "NULL" : "'" + EscapeSqlText(strValidateDate) + "'", EscapeSqlText(drLicense["vendor_url"].ToString())));
        }
        #endregion
    }
}
