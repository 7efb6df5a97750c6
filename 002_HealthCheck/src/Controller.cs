/*
 * Reads health-check data for recorders and their channels from a database and exposes the results
 * through public fields: the company name and logo, a per-device block dictionary, an event list,
 * a status list and page counters. The constructor chooses between SQLite and MySQL from an
 * optional "dbclass" file. StrDBClass later decides the SQL time-format function and whether
 * fetched recording data is stored. The paged log methods each run a COUNT query, clamp the page,
 * then run a LIMIT query with the same filters and rebuild their list. GetNewTriggerEvents and
 * GetNewHealthEvents insert into ListEvent and ListStatus, so GetEventTriggerLog and GetNvrPushLog
 * must run first to create those lists. GetRecordData stores recording spans as XML per device,
 * and FormatRecordData reads them back as per-channel, per-day runs of recorded and unrecorded
 * time.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using DataAccessLibrary;
using System.Data;
using System.Xml;
using QAVTECH.CGI;
using System.Windows.Media.Imaging;
using System.IO;
using System.Diagnostics;

namespace HealthCheck
{
    /// <summary>
    /// Holds no cache between calls: each public method overwrites or extends the fields it owns,
    /// and callers read those fields afterwards.
    /// </summary>
    public class Controller
    {
        // Constants
        const int ALL_ROW_LIMIT = 50;

        // DB related
        string StrDBClass;
        private DataAccess DA;
        public string StrCompany;

        // Controls Update
        public int IBlockPage = 0;
        public int IBlockTotalPages = 0;
        public int IBlockTotalRecords = 0;
        /// <summary>
        /// Event counters are set by GetEventTriggerLog; IEventTotalRecords then grows by the row
        /// count of each GetNewTriggerEvents call.
        /// </summary>
        public int IEventPage = 0;
        public int IEventTotalPages = 0;
        public int IEventTotalRecords = 0;
        /// <summary>
        /// Status counters are set by GetNvrPushLog; IStatusTotalRecords then grows by the row
        /// count of each GetNewHealthEvents call.
        /// </summary>
        public int IStatusPage = 0;
        public int IStatusTotalPages = 0;
        public int IStatusTotalRecords = 0;
        /// <summary>
        /// Set by GetCompanyInfo only when the logo column holds data; otherwise it keeps whatever
        /// an earlier call left.
        /// </summary>
        public BitmapImage ImageLogo;
        /// <summary>
        /// Keyed by DeviceId; GetNvrPushStatus clears and refills it on every call.
        /// </summary>
        public Dictionary<int, MainBlockData> DictBlockData;
        /// <summary>
        /// Ordered newest first; GetNewTriggerEvents inserts at index 0 and trims the list to
        /// ALL_ROW_LIMIT.
        /// </summary>
        public List<Event> ListEvent;
        /// <summary>
        /// Ordered newest first; GetNewHealthEvents inserts at index 0 and trims the list to
        /// ALL_ROW_LIMIT.
        /// </summary>
        public List<Status> ListStatus;

        /// <summary>
        /// Defaults to the SQLite database file. When a file named "dbclass" exists in the working
        /// directory, its whole text becomes the backend name. A name containing "MySQL" switches
        /// the key to the application config file name. The text is not trimmed, so a trailing
        /// newline stays in StrDBClass; the Contains checks used elsewhere still match.
        /// </summary>
        public Controller()
        {
            StrDBClass = "SQLite";
            string strConnKey = "avm600system.db3";
            if (File.Exists("dbclass"))
            {
                StrDBClass = File.ReadAllText("dbclass");
                if (StrDBClass.Contains("MySQL"))
                    strConnKey = "MainControlPanel.exe.config";
            }
            DA = new DataAccess(StrDBClass, strConnKey);
        }

        /// <summary>
        /// Returns true only when system_config has custom_ver equal to 1 and the first cms_logo
        /// row has both a non-empty name and a logo. In every other case it returns false.
        /// StrCompany is reset to the default name first, so it is always set on return. An empty
        /// system_config table makes Rows[0] throw.
        /// </summary>
        public bool GetCompanyInfo()
        {
            this.StrCompany = "MELBETRA";
            string strCmd = "SELECT custom_ver FROM system_config LIMIT 1";
            bool custVer = Convert.ToInt32(this.DA.GetInfoData(strCmd).Tables[0].Rows[0][0]) == 1;
            if (custVer)
            {
                // Only the first logo row is read; any further rows are ignored.
                strCmd = "SELECT logo, name FROM cms_logo LIMIT 1";
                DataTable dt = this.DA.GetInfoData(strCmd).Tables[0];

                if (dt.Rows.Count > 0)
                {
                    DataRow dtRow = dt.Rows[0];
                    // A NULL name keeps the default set above. An empty-string name is copied,
                    // which makes the check below return false.
                    if (dtRow["name"] != DBNull.Value)
                    {
                        this.StrCompany = dtRow["name"].ToString();
                    }
                    using (MemoryStream oMemStream = new MemoryStream())
                    {
                        if (dtRow["logo"] != DBNull.Value)
                        {
                            // The cast needs the column to come back as a byte array, as blob
                            // columns do in ADO.NET.
                            byte[] img = (byte[])dtRow["logo"];
                            this.ImageLogo = BitmapImageFromByteArray(img);
                        }
                    }

                    // Both parts are needed for true. For example, a name with a NULL logo on a
                    // first call returns false, because ImageLogo is still null.
                    if ((this.StrCompany != "") && (this.ImageLogo != null))
                        return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Wraps the bytes in a stream that is not disposed here. With the default cache option, a
        /// BitmapImage may read from its StreamSource after EndInit, so the stream must stay
        /// readable.
        /// </summary>
        private static BitmapImage BitmapImageFromByteArray(byte[] bytes)
        {
            MemoryStream stream = new MemoryStream(bytes);
            stream.Seek(0, SeekOrigin.Begin);
            BitmapImage image = new BitmapImage();
            // StreamSource has to be assigned between BeginInit and EndInit. EndInit starts
            // loading and throws if the bytes are not a decodable image.
            image.BeginInit();
            image.StreamSource = stream;
            image.EndInit();
            return image;
        }

        #region NVR Status

        /// <summary>
        /// Fills DictBlockData for one page of recorders. Each block gets translated HDD, power and
        /// fan states, an overall state and one SubBlockData per channel, ordered by sortby/sortdir
        /// or by the default order. page is 1-based and limit is the page size. The XML string
        /// built alongside the dictionary mirrors the same values.
        /// </summary>
        public void GetNvrPushStatus(string lang, double page, int limit, string sortby, string sortdir)
        {
            string strCmd = "SELECT COUNT(nvr_id) AS totalRecords FROM nvr_push_status";
            // The total is counted over nvr_push_status alone, while the page query below also
            // joins the device tables and filters on SourceCh.
            DataTable dtTotalRec = DA.GetInfoData(strCmd).Tables[0];

            double totalRecords = Convert.ToDouble(dtTotalRec.Rows[0]["totalRecords"].ToString());
            double totalPages = 0;

            if (totalRecords > 0)
            {
                // Example: 23 records with limit 10 give Ceiling(2.3) = 3 pages. With no records,
                // totalPages stays 0.
                totalPages = Math.Ceiling(totalRecords / limit);
            }

            // A requested page past the end is pulled back to the last page. For example, page 5
            // of 3 becomes 3, giving offset 20.
            if (page > totalPages)
            {
                page = totalPages;
            }

            // Offset is (page - 1) * limit, floored at 0. This keeps page 0, or the 0 pages of an
            // empty table, from producing a negative LIMIT offset.
            double start = Math.Max(0, (limit * page) - limit);

            IBlockTotalPages = (int)totalPages;

            // Clearing the existing dictionary, rather than replacing it, lets anything holding
            // the reference see the refreshed contents.
            if (DictBlockData == null)
                DictBlockData = new Dictionary<int, MainBlockData>();
            else
                DictBlockData.Clear();

            string strXml = "<nvrStatuses>";
            strXml += "<totalPages>" + totalPages + "</totalPages>";

            // Default order: devices with the most channels first, then by name.
            string sortLimit = "device_channels DESC, device_name ASC";
            // sortby is spliced into SQL only when it is made of letters, digits, underscores and
            // dots. The direction is reduced to ASC, DESC or nothing; nothing leaves the
            // database's default ascending order.
            if (sortby != "" && IsSqlIdentifier(sortby))
                sortLimit = sortby + " " + SqlSortDirection(sortdir);

            // The "LIMIT offset, count" form is accepted by both SQLite and MySQL. start is an
            // integral double, so it formats without a decimal point. Only rows whose SourceCh is
            // '/ch0' are listed.
            strCmd = string.Format("SELECT DeviceId, nvr_id, is_backup, hdd_size, fan_num, fan_start, fan_status, power_num, power_start, power_status, hdd_num, hdd_start, hdd_status, ipc_info, channel_status, channel_recover, channel_sd, pir_motion, motion, alarm, update_time, device_name, device_channels, SourceIp, SourcePort, is_NVR FROM avmediaserver AS A LEFT JOIN privilege_device AS B ON A.DeviceId = B.device_id LEFT JOIN privilege_device_group AS C ON B.device_group_id = C.device_group_id JOIN nvr_push_status AS D ON A.DeviceId = D.nvr_id WHERE SourceCh='/ch0' ORDER BY {0} LIMIT {1}, {2}", sortLimit, start, limit);
            DataSet ds = DA.GetInfoData(strCmd);
            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                string[] iStatus;
                string[] fStatus;
                string[] pStatus;
                string[] split;
                string strHdd;
                string strFan;
                string strPower;
                string strImgUrl = "";

                // Each row yields one status element and one dictionary block. The row's branch
                // (offline or live) decides every state written for that block.
                foreach (DataRow dr in dt.Rows)
                {
                    int connOnline = 0;
                    string nvrStatus;
                    string strNvrClass;

                    // Reset per row because these three strings are declared outside the loop and
                    // are built up by appending.
                    strHdd = strFan = strPower = string.Empty;

                    string hdds = dr["hdd_size"].ToString();
                    // device_channels can come back NULL through the LEFT JOINs; its empty string
                    // then makes int.Parse throw.
                    int totalChannels = int.Parse(dr["device_channels"].ToString());

                    // A missing HDD size is shown as "0" rather than left blank.
                    if (hdds == "")
                        hdds = "0";

                    /* XHR Root */
                    strXml += "<status>";
                    strXml += "<deviceId>" + dr["DeviceId"].ToString() + "</deviceId>";
                    strXml += "<nvrId>" + dr["nvr_id"].ToString() + "</nvrId>";
                    strXml += "<nvrName>" + dr["device_name"].ToString() + "</nvrName>";
                    strXml += "<nvrIp>" + dr["SourceIp"].ToString() + "</nvrIp>";
                    strXml += "<nvrPort>" + dr["SourcePort"].ToString() + "</nvrPort>";
                    strXml += "<hddSize>" + hdds + "</hddSize>";
                    strXml += "<deviceChs>" + dr["device_channels"].ToString() + "</deviceChs>";

                    // If the same DeviceId appears twice, the existing block keeps its name and
                    // address; only Hdd and the state fields assigned below are overwritten.
                    int dictKey = Convert.ToInt32(dr["DeviceId"]);
                    if (!DictBlockData.ContainsKey(dictKey))
                    {
                        DictBlockData[dictKey] = new MainBlockData(dictKey,
                                                                dr["device_name"].ToString(),
                                                                dr["SourceIp"].ToString(),
                                                                Convert.ToInt32(dr["SourcePort"]),
                                                                hdds);
                    }
                    else
                    {
                        DictBlockData[dictKey].Hdd = hdds;
                    }

                    // Connection is offline when the last push is too old or the device is not the NVR itself
                    System.DateTime nowTime = System.DateTime.Now;
                    // An empty update_time is replaced by a fixed past time, so the age test below
                    // always sends such rows to the offline branch.
                    System.DateTime lastPushTime;
                    if (dr["update_time"].ToString() == "")
                        lastPushTime = System.DateTime.Parse("2000-01-01 00:00:00");
                    else
                        lastPushTime = System.DateTime.Parse(dr["update_time"].ToString());

                    // Example: a push 45 seconds old keeps connOnline at 0 and takes the live
                    // branch; at 61 seconds, or when the two id columns differ as text, connOnline
                    // becomes 1 and the offline branch runs. DateTime.Parse uses the current
                    // culture.
                    System.TimeSpan diffTime = nowTime - lastPushTime;
                    if ((diffTime.TotalSeconds > 60) || (dr["DeviceId"].ToString() != dr["nvr_id"].ToString()))
                    {
                        connOnline = 1;
                    }

                    // Offline devices get every state set to translated "Offline", the block state
                    // set to untranslated "Offline", and every channel drawn black with the label
                    // "Offline".
                    if (connOnline != 0)
                    {
                        strXml += "<hddStatus>" + "Offline" + "</hddStatus>";
                        strXml += "<fanStatus>" + "Offline" + "</fanStatus>";
                        strXml += "<powerStatus>" + "Offline" + "</powerStatus>";
                        strXml += "<nvrClass>" + "nvrStatusOffline" + "</nvrClass>";

                        DictBlockData[dictKey].HddStat = TranslateHealthCheck("Offline", lang);
                        DictBlockData[dictKey].PwrStat = TranslateHealthCheck("Offline", lang);
                        DictBlockData[dictKey].FanStat = TranslateHealthCheck("Offline", lang);
                        DictBlockData[dictKey].Stat = "Offline";
                        DictBlockData[dictKey].ListChannel.Clear();

                        // Channels are numbered from 1 in both the XML and SubBlockData.
                        for (int ch = 0; ch < totalChannels; ch++)
                        {
                            strXml += "<channel>" + string.Format("<![CDATA[<div class='statusLightBlack'><div class='chStatusNum'>{0}</div><div class='chStatusInfo'></div></div>]]>", ch + 1) + "</channel>";

                            DictBlockData[dictKey].ListChannel.Add(new SubBlockData(ch + 1, ch + 1, "Offline", "statusLightBlack", "Offline"));
                        }
                    }
                    else
                    {
                        // Each status column is a comma list of name=value entries. A first entry
                        // of "Initializing" or an empty column skips parsing, and that part then
                        // counts as Normal.
                        iStatus = dr["hdd_status"].ToString().Split(',');
                        fStatus = dr["fan_status"].ToString().Split(',');
                        pStatus = dr["power_status"].ToString().Split(',');

                        if (iStatus.Length != 0)
                        {
                            if (iStatus[0] != "Initializing" & iStatus[0] != "")
                            {
                                foreach (string status in iStatus)
                                {
                                    // Only entries whose value is not "OK" are kept, as
                                    // "name:value " with a trailing space. For example,
                                    // "HDD1=OK,HDD2=Fail" gives "HDD2:Fail ". An entry without '='
                                    // makes split[1] throw.
                                    split = status.Split('=');
                                    if (split[1] != "OK")
                                    {
                                        strHdd += string.Format("{0}:{1} ", split[0], split[1]);
                                    }
                                }
                            }
                        }


                        if (fStatus.Length != 0)
                        {
                            if ((fStatus[0] != "Initializing" & fStatus[0] != ""))
                            {
                                foreach (string status in fStatus)
                                {
                                    split = status.Split('=');
                                    if (split[1] != "OK")
                                    {
                                        strFan += string.Format("{0}:{1} ", split[0], split[1]);
                                    }
                                }
                            }
                        }

                        if (pStatus.Length != 0)
                        {
                            if ((pStatus[0] != "Initializing" & pStatus[0] != ""))
                            {
                                foreach (string status in pStatus)
                                {
                                    split = status.Split('=');
                                    if (split[1] != "OK")
                                    {
                                        strPower += string.Format("{0}:{1} ", split[0], split[1]);
                                    }
                                }
                            }
                        }

                        // An empty result means every entry was OK, which is shown as "Normal".
                        strHdd = strHdd == "" ? "Normal" : strHdd;
                        strFan = strFan == "" ? "Normal" : strFan;
                        strPower = strPower == "" ? "Normal" : strPower;

                        // Any single non-Normal part marks the whole device as Error. Backup is
                        // only reported for a device whose three parts are all Normal and whose
                        // is_backup is "1".
                        if (strHdd != "Normal" | strFan != "Normal" | strPower != "Normal")
                        {
                            strNvrClass = "nvrStatusError";
                            nvrStatus = "Error";
                        }
                        else
                        {
                            strNvrClass = "nvrStatusNormal";
                            nvrStatus = "Normal";
                            if (dr["is_backup"].ToString() == "1")
                            {
                                strNvrClass = "nvrStatusBackup";
                                nvrStatus = "Backup";
                            }
                        }

                        strXml += "<hddStatus>" + strHdd + "</hddStatus>";
                        strXml += "<fanStatus>" + strFan + "</fanStatus>";
                        strXml += "<powerStatus>" + strPower + "</powerStatus>";
                        strXml += "<nvrClass>" + strNvrClass + "</nvrClass>";

                        // Translation replaces substrings, so a text such as "HDD2:Fail " has its
                        // known words translated and the rest kept.
                        DictBlockData[dictKey].HddStat = TranslateHealthCheck(strHdd, lang);
                        DictBlockData[dictKey].PwrStat = TranslateHealthCheck(strPower, lang);
                        DictBlockData[dictKey].FanStat = TranslateHealthCheck(strFan, lang);
                        DictBlockData[dictKey].Stat = nvrStatus;
                        DictBlockData[dictKey].ListChannel.Clear();

                        // iStatus is reused here for the per-channel ipc_info list, which supplies
                        // the labels of green channels.
                        iStatus = dr["ipc_info"].ToString().Split(',');
                        string[] chStatus = dr["channel_status"].ToString().Split(',');
                        string[] chSd = dr["channel_sd"].ToString().Split(',');
                        string[] chRecover = dr["channel_recover"].ToString().Split(',');
                        string[] alarm = dr["alarm"].ToString().Split(',');
                        string[] pir = dr["pir_motion"].ToString().Split(',');
                        string[] motion = dr["motion"].ToString().Split(',');
                        // Lists every device sharing this recorder's SourceIp, ordered by
                        // device_id. Channel ch reads row ch + 1, so row 0 is never used for a
                        // channel, and the table needs more rows than totalChannels or the row
                        // index throws.
                        strCmd = string.Format("SELECT device_id, device_name, health_check FROM avmediaserver AS A LEFT JOIN privilege_device AS B ON A.DeviceId = B.device_id WHERE SourceIp = (SELECT SourceIp FROM avmediaserver WHERE DeviceId={0}) ORDER BY device_id", dr["nvr_id"].ToString());
                        DataTable dtChDev = DA.GetInfoData(strCmd).Tables[0];

                        // Update IPC status
                        for (int ch = 0; ch < totalChannels; ch++)
                        {
                            string sImg = motion[ch] == "1" ? "statusLightLightBlue" : "statusLightGreen";
                            sImg = pir[ch] == "1" ? "statusLightBlue" : sImg;
                            sImg = alarm[ch] == "1" ? "statusLightDarkBlue" : sImg;
                            sImg = chRecover[ch] != "-1" ? "statusLightOrange" : sImg;

                            // Only the SD list is bounds-checked; a shorter list leaves the colour
                            // from the earlier steps.
                            if (ch < chSd.Length)
                            {
                                if ((chSd[ch] == "1") || (chSd[ch] == "2"))
                                {
                                    sImg = "statusLightRed";
                                }
                            }

                            // With health_check off, the channel is grey whatever its events say.
                            // With it on, channel_status "1" overrides everything with black.
                            if (dtChDev.Rows[ch + 1]["health_check"].ToString() == "1")
                                sImg = chStatus[ch] == "1" ? "statusLightBlack" : sImg;
                            else
                                sImg = "statusLightGrey";

                            // Maps the chosen colour to its label. Red is only chosen for SD
                            // values "1" and "2", so the inner switch always assigns a label.
                            switch (sImg)
                            {
                                case "statusLightGreen":
                                    // The ipc_info entry is used only when it has as many entries
                                    // as channel_status, so the indexes line up. For example,
                                    // "720" becomes the label "720b".
                                    if (iStatus.Length == chStatus.Length)
                                        strImgUrl = iStatus[ch] + "b";
                                    else
                                        strImgUrl = "";
                                    break;
                                case "statusLightLightBlue":
                                    strImgUrl = "Motion";
                                    break;
                                case "statusLightBlue":
                                    strImgUrl = "PIR";
                                    break;
                                case "statusLightDarkBlue":
                                    strImgUrl = "Alarm";
                                    break;
                                case "statusLightOrange":
                                    strImgUrl = chRecover[ch] + "%";
                                    break;
                                case "statusLightRed":
                                    switch (chSd[ch])
                                    {
                                        case "1":
                                            strImgUrl = "Error";
                                            break;
                                        case "2":
                                            strImgUrl = "Full";
                                            break;
                                    }
                                    break;
                                case "statusLightBlack":
                                    // Black is labelled video loss except on a backup recorder,
                                    // where it carries no label.
                                    if (dr["is_backup"].ToString() != "1")
                                    {
                                        strImgUrl = "Vloss";
                                    }
                                    else
                                    {
                                        strImgUrl = "";
                                    }
                                    break;
                                case "statusLightGrey":
                                    strImgUrl = "";
                                    break;
                            }

                            // The markup sits in CDATA so its angle brackets and quotes survive
                            // inside the XML text. The title attribute carries the channel's
                            // device name.
                            strXml += "<channel>" + string.Format("<![CDATA[<div class='{0}' title='{1}'><div class='chStatusNum'>{2}</div><div class='chStatusInfo'>{3}</div></div>]]>", sImg, dtChDev.Rows[ch + 1]["device_name"].ToString(), ch + 1, strImgUrl) + "</channel>";

                            // SubBlockData receives the translated label, the colour class and the
                            // device name from the same row used for the title.
                            DictBlockData[dictKey].ListChannel.Add(new SubBlockData(ch + 1, ch + 1, TranslateHealthCheck(strImgUrl, lang), sImg, dtChDev.Rows[ch + 1]["device_name"].ToString()));

                            // Debug.WriteLine is compiled only into builds where DEBUG is defined.
                            Debug.WriteLine(dtChDev.Rows[ch + 1]["device_name"].ToString());
                        }

                    }
                    strXml += "</status>";
                }

                strXml += "</nvrStatuses>";
            }
        }

        #endregion

        #region VMS Recorded Data

        /// <summary>
        /// Fetches recording spans for one device through CGI, but writes them only on SQLite.
        /// There it serialises them as
        /// RecordSearchResult/SearchResults/SearchResult(Channel)/Recrods/Record(Begin, End) and
        /// replaces the device's searchrecord row. On other backends the result is fetched and then
        /// dropped.
        /// </summary>
        public void GetRecordData(int iDeviceID)
        {
            CGI cgi = new CGI();
            CGI.CQRecordSearchResult theRecordData = cgi.GetRecordData(iDeviceID);
            string strCmd;
            if (StrDBClass.Contains("SQLite"))
            {
                // Generate XML from Data
                XmlDocument doc = new XmlDocument();
                // The document is still empty, so DocumentElement is null and InsertBefore with a
                // null reference appends the declaration as the first node.
                XmlDeclaration decl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
                XmlElement root = doc.DocumentElement;
                doc.InsertBefore(decl, root);
                XmlElement r_root = (XmlElement)doc.AppendChild(doc.CreateElement("", "RecordSearchResult", ""));
                XmlElement sr_root = (XmlElement)r_root.AppendChild(doc.CreateElement("", "SearchResults", ""));

                foreach (var eByChannel in theRecordData.SearchResults)
                {
                    XmlElement sr = (XmlElement)sr_root.AppendChild(doc.CreateElement("", "SearchResult", ""));
                    sr.SetAttribute("Channel", eByChannel.Channel.ToString());
                    // FormatRecordData reaches this element through FirstChild rather than by
                    // name, so the element name itself is never looked up.
                    XmlElement r = (XmlElement)sr.AppendChild(doc.CreateElement("", "Recrods", ""));
                    foreach (var eByRecord in eByChannel.Recrods)
                    {
                        XmlElement e = (XmlElement)r.AppendChild(doc.CreateElement("", "Record", ""));
                        // The 'T' in the pattern is not a format specifier and is written
                        // literally, giving ISO-like local times with no offset, which
                        // DateTime.Parse reads back.
                        e.SetAttribute("Begin", eByRecord.Begin.ToString("yyyy-MM-ddTHH:mm:ss"));
                        e.SetAttribute("End", eByRecord.End.ToString("yyyy-MM-ddTHH:mm:ss"));
                    }
                }

                // Store XML
                strCmd = "DELETE FROM searchrecord WHERE DeviceID = " + iDeviceID;
                // Deleting first keeps this code path to at most one row per device, which
                // FormatRecordData relies on when it reads Rows[0].
                DA.UpdateInfoData(strCmd);
                strCmd = string.Format("INSERT INTO searchrecord (DeviceID, RecordData) VALUES ({0}, '{1}')", iDeviceID, BeutifyXML(doc));
                DA.AddInfoData(strCmd);
            }
        }


        /// <summary>
        /// Builds channel number to (day to DailyRecords). Each day's list alternates recorded runs
        /// (true) and unrecorded gaps (false) and is padded to cover the whole day. reload first
        /// refreshes the stored data through GetRecordData. Days between a channel's first and last
        /// record that have no data get empty entries. Every channel from 1 to device_channels is
        /// present, possibly with an empty dictionary.
        /// </summary>
        public SortedDictionary<int, SortedDictionary<DateTime, DailyRecords>> FormatRecordData(int iDeviceID, bool reload = false)
        {
            if (reload)
            {
                GetRecordData(iDeviceID);
            }

            SortedDictionary<int, SortedDictionary<DateTime, DailyRecords>> dict = 
                new SortedDictionary<int, SortedDictionary<DateTime, DailyRecords>>();

            string strCmd = "SELECT RecordData FROM searchrecord WHERE DeviceID = " + iDeviceID;
            DataSet ds = DA.GetInfoData(strCmd);
            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    XmlDocument xml = new XmlDocument();
                    // LoadXml throws if the stored text is not well-formed XML.
                    xml.LoadXml(dr["RecordData"].ToString());

                    XmlNodeList xmlRecordData = xml.GetElementsByTagName("SearchResult");

                    // t is only a sentinel: runStart still equal to t means no run has started yet
                    // for the current day.
                    var t = new DateTime(1983, 5, 31);
                    foreach (XmlNode iChannel in xmlRecordData)
                    {
                        var dictDaily = new SortedDictionary<DateTime, DailyRecords>();
                        var i_Ch = int.Parse(iChannel.Attributes["Channel"].Value);
                        // FirstChild is the Recrods element, so its children are the Record
                        // elements in stored order.
                        XmlNodeList dt_list = iChannel.FirstChild.ChildNodes;

                        if (dt_list.Count > 0)
                        {
                            // The span is taken from the first and last records in stored order,
                            // so the records must be sorted by Begin for the gap-filling loop to
                            // cover the right days.
                            var begin = dt_list[0].Attributes["Begin"].Value;
                            var end = dt_list[dt_list.Count - 1].Attributes["Begin"].Value;
                            DateTime dtSt = DateTime.Parse(begin).Date;
                            DateTime dtEnd = DateTime.Parse(end).Date;

                            // Groups records by the calendar date of their Begin; a record
                            // crossing midnight stays entirely on its start day.
                            Dictionary<DateTime, List<XmlNode>> _dict = new Dictionary<DateTime, List<XmlNode>>();
                            foreach (XmlNode iRecord in dt_list)
                            {
                                var begin_r = iRecord.Attributes["Begin"].Value;
                                DateTime dt_r = DateTime.Parse(begin_r).Date;
                                if (_dict.ContainsKey(dt_r))
                                {
                                    _dict[dt_r].Add(iRecord);
                                }
                                else
                                {
                                    _dict[dt_r] = new List<XmlNode>();
                                    _dict[dt_r].Add(iRecord);
                                }
                            }

                            // prev starts at the sentinel, so the first record always counts as a
                            // gap large enough to open a run, and with no run open nothing is
                            // emitted for it.
                            foreach (var _iDay in _dict)
                            {
                                var runStart = t;
                                var prev = t;
                                var iRecordList = new List<Record>();
                                foreach (XmlNode _iRecord in _iDay.Value)
                                {
                                    var begin_r = _iRecord.Attributes["Begin"].Value;
                                    var end_r = _iRecord.Attributes["End"].Value;
                                    DateTime dtBegin = DateTime.Parse(begin_r);
                                    DateTime dt_end = DateTime.Parse(end_r);

                                    // Gaps of two minutes or less merge into the current run.
                                    // Example: 08:00–08:10, 08:11–08:20 and 08:30–08:40 give run
                                    // 08:00–08:20, gap 08:21–08:29, and then run 08:30–08:40 added
                                    // after the loop.
                                    if ((dtBegin - prev).TotalMinutes > 2)
                                    {
                                        // Off time is more then two minutes
                                        if (runStart != t)
                                        {
                                            iRecordList.Add(new Record(true, runStart, prev));
                                            iRecordList.Add(new Record(false, prev.AddMinutes(1), dtBegin.AddMinutes(-1)));
                                        }
                                        runStart = dtBegin;
                                    }
                                    // prev takes each record's End in turn, so the code expects
                                    // records in order and not overlapping.
                                    prev = dt_end;
                                }
                                // Closes the last open run of the day.
                                if (runStart != t)
                                {
                                    iRecordList.Add(new Record(true, runStart, prev));
                                }

                                if (iRecordList.Count > 0)
                                {
                                    // Continuing the example, the first run starts at 08:00:00,
                                    // not midnight, so a gap from the day's start to 07:59 is put
                                    // in front.
                                    if (iRecordList[0].Begin.ToString("HH:mm:ss") != "00:00:00")
                                    {
                                        iRecordList.Insert(0, new Record(false, _iDay.Key, iRecordList[0].Begin.AddMinutes(-1)));
                                    }

                                    // The last run ends at 08:40, so a gap from 08:41 to 23:59:59
                                    // is appended; 86399 seconds is one second short of a full
                                    // day.
                                    if (iRecordList[iRecordList.Count - 1].End.ToString("HH:mm:ss") != "23:59:59")
                                    {
                                        iRecordList.Add(new Record(false, 
                                            iRecordList[iRecordList.Count - 1].End.AddMinutes(1),
                                            _iDay.Key.AddSeconds(86399)));
                                    }
                                }

                                // The count stored is the number of entries in the list, counting
                                // gaps as well as runs.
                                dictDaily[_iDay.Key] = new DailyRecords(iRecordList.Count, _iDay.Key, iRecordList);
                            }

                            // Only days strictly between the first and last dates are filled; both
                            // end days already have entries from the grouping above.
                            var day = dtSt.AddDays(1);
                            while (day < dtEnd)
                            {
                                if (!dictDaily.ContainsKey(day))
                                {
                                    dictDaily[day] = new DailyRecords(0, day, new List<Record>());
                                }
                                day = day.AddDays(1);
                            }


                        }
                        // A SearchResult with no records still produces an empty dictionary for
                        // its channel. A repeated Channel attribute overwrites the earlier one.
                        dict[i_Ch] = dictDaily;
                    }


                }
            }

            // Pads the result so that channels 1 to device_channels all exist even when no
            // recording data is stored for them. A missing device row or a count of 0 adds
            // nothing.
            strCmd = "SELECT device_channels FROM privilege_device WHERE device_id = " + iDeviceID;
            ds = DA.GetInfoData(strCmd);
            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    int totalChannels = Convert.ToInt32(dr["device_channels"]);

                    for (var iCh = 1; iCh <= totalChannels; iCh++)
                    {
                        if (!dict.ContainsKey(iCh))
                        {
                            dict[iCh] = new SortedDictionary<DateTime, DailyRecords>();
                        }
                    }
                }
            }

            return dict;
        }

        /// <summary>
        /// Serialises with tab indentation and platform newlines. Disposing the writer at the end
        /// of the using block flushes it into the StringBuilder, so the builder must only be read
        /// after that block.
        /// </summary>
        string BeutifyXML(XmlDocument xmlDoc)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings =
                new XmlWriterSettings()
                {
                    Indent = true,
                    IndentChars = "\t",
                    NewLineChars = Environment.NewLine,
                    NewLineHandling = NewLineHandling.Replace
                };
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                xmlDoc.Save(writer);
            }
            return sb.ToString();
        }


        #endregion

        #region Event Triggers Log

        /// <summary>
        /// Fills ListEvent with one page of av_status_log rows between the two time bounds, newest
        /// first. isIO limits the rows to event_type_id 2 and takes the address from
        /// io_controllers. nvrId "0" means all devices. Otherwise a device is matched by id for I/O
        /// events, or, for other events, every device with the same SourceIp and SourcePort as that
        /// id is included. The count and page queries repeat the same filters and must be changed
        /// together.
        /// </summary>
        public void GetEventTriggerLog(string nvrId, string startDate, string endDate, double pagenum, int pagelimit, string lang, bool isIO)
        {
            // Dates are compared as quoted text literals, with any single quotes doubled by
            // SqlText.
            string strCmd = string.Format("SELECT COUNT(rowid) FROM av_status_log AS A LEFT JOIN avmediaserver AS B ON A.device_id = B.DeviceId WHERE status_time>'{0}' AND status_time<'{1}'", SqlText(startDate), SqlText(endDate));
            if (isIO)
            {
                strCmd += string.Format(" AND event_type_id=2");
            }
            if (nvrId != "0")
            {
                if (isIO) {
                    // A non-numeric nvrId passes the "0" test but SqlNumber turns it into 0, which
                    // matches no DeviceId unless one is 0.
                    strCmd += string.Format(" AND B.DeviceId={0}", SqlNumber(nvrId));
                }
                else {
                    strCmd += string.Format(" AND SourceIp = (SELECT SourceIp FROM avmediaserver WHERE DeviceId={0}) AND SourcePort = (SELECT SourcePort FROM avmediaserver WHERE DeviceId={0})", SqlNumber(nvrId));
                }
            }

            DataTable dtTotalrec = DA.GetInfoData(strCmd).Tables[0];

            double totalRecords = Convert.ToDouble(dtTotalrec.Rows[0]["COUNT(rowid)"].ToString());
            double totalPages = 0;

            if (totalRecords > 0)
            {
                // Example: 45 records with a page size of 20 give Ceiling(2.25) = 3 pages.
                totalPages = Math.Ceiling(totalRecords / pagelimit);
            }

            if (pagenum > totalPages)
            {
                pagenum = totalPages;
            }

            // Offset is (pagenum - 1) * pagelimit; for page 3 of size 20 it is 40, giving "LIMIT
            // 40,20".
            double startrec = (pagelimit * pagenum) - pagelimit;
            double endrec = startrec + pagelimit;
            if (endrec > totalRecords)
            {
                endrec = totalRecords;
            }
            // The second LIMIT number is the page size; LIMIT itself stops at the last row.
            endrec = pagelimit;

            string strXml = "<eventLog>";
            strXml += "<page>" + pagenum + "</page>";
            strXml += "<totalpages>" + totalPages + "</totalpages>";
            strXml += "<totalrecords>" + totalRecords + "</totalrecords>";
            strXml += "<records>";

            IEventPage = (int)pagenum;
            IEventTotalPages = (int)totalPages;
            IEventTotalRecords = (int)totalRecords;
            // Cleared in place so existing holders of the list see the new page.
            if (ListEvent == null)
                ListEvent = new List<Event>();
            else
                ListEvent.Clear();

            if (totalRecords > 0)
            {
                // The two backends return different text: MySQL gives "yyyy/MM/dd HH:mm:ss",
                // SQLite gives "yyyy-MM-dd HH:mm:ss".
                string strTime = "DATE_FORMAT(status_time, '%Y/%m/%d %H:%i:%s')";
                if (StrDBClass.Contains("SQLite"))
                    strTime = "STRFTIME('%Y-%m-%d %H:%M:%S', status_time)";
                strCmd = string.Format("SELECT rowid, A.device_id AS dev_id, mapping_ch_id, A.device_name AS dev_name, SourceIp, SourcePort, ip_address, port, user_name, {2} AS status_time FROM av_status_log AS A LEFT JOIN avmediaserver AS B ON A.device_id = B.DeviceId LEFT JOIN io_controllers AS C ON A.device_id = C.device_id WHERE status_time>'{0}' AND status_time<'{1}'", SqlText(startDate), SqlText(endDate), strTime);
                if (isIO)
                {
                    strCmd += string.Format(" AND event_type_id=2");
                }
                if (nvrId != "0")
                {
                    if (isIO)
                    {
                        strCmd += string.Format(" AND A.device_id={0}", SqlNumber(nvrId));
                    }
                    else
                    {
                        strCmd += string.Format(" AND SourceIp = (SELECT SourceIp FROM avmediaserver WHERE DeviceId={0}) AND SourcePort = (SELECT SourcePort FROM avmediaserver WHERE DeviceId={0})", SqlNumber(nvrId));
                    }
                }

                Debug.WriteLine(startrec + "," + endrec);

                strCmd += string.Format(" ORDER BY status_time DESC LIMIT {0},{1}", startrec, endrec);
                DataTable dt = DA.GetInfoData(strCmd).Tables[0];
                string strIp, strPort;
                for (int rs = 0; rs < dt.Rows.Count; rs++)
                {
                    DataRow dr = dt.Rows[rs];

                    // Rows without a mapping_ch_id are skipped for the list but still count in
                    // totalRecords and in the page arithmetic.
                    if (dr["mapping_ch_id"] != DBNull.Value)
                    {
                        if (isIO)
                        {
                            strIp = dr["ip_address"].ToString();
                            strPort = dr["port"].ToString();
                        }
                        else
                        {
                            strIp = dr["SourceIp"].ToString();
                            strPort = dr["SourcePort"].ToString();
                        }

                        strXml += 
                            "<record>" + 
                            "<rowId>" + dr["rowid"].ToString() + "</rowId>" +
                            "<deviceId>" + dr["dev_id"].ToString() + "</deviceId>" +
                            "<mappingId>" + dr["mapping_ch_id"].ToString() + "</mappingId>" +
                            "<deviceName>" + dr["dev_name"].ToString() + "</deviceName>" +
                            "<ipAddress>" + strIp + "</ipAddress>" +
                            "<port>" + strPort + "</port>" +
                            "<eventName>" + "<![CDATA[<span class='tableMainCol'>" + dr["user_name"].ToString() + "</span>]]>" + "</eventName>" +
                            "<statusTime>" + dr["status_time"].ToString() + "</statusTime>" +
                            "</record>";

                        // The port is converted with Convert.ToInt32, so an empty or non-numeric
                        // port column throws FormatException.
                        ListEvent.Add(new Event(
                                        TranslateHealthCheck(dr["user_name"].ToString(), lang),
                                        Convert.ToInt32(dr["mapping_ch_id"]),
                                        dr["dev_name"].ToString(),
                                        strIp,
                                        Convert.ToInt32(strPort),
                                        dr["status_time"].ToString()
                                        ));
                    }
                }
            }

            strXml += "</records>";
            strXml += "</eventLog>";
        }


        /// <summary>
        /// Appends up to limit new events in the time window to the front of ListEvent. Rows are
        /// read oldest first and each is inserted at index 0, so the newest ends at the top.
        /// ListEvent must already exist, which GetEventTriggerLog ensures; a null list makes Insert
        /// throw. The filters match GetEventTriggerLog's.
        /// </summary>
        public void GetNewTriggerEvents(string nvrId, string startDate, string endDate, int limit, string lang, bool isIO)
        {
            string strTime = "DATE_FORMAT(status_time, '%Y/%m/%d %H:%i:%s')";
            if (StrDBClass.Contains("SQLite"))
                strTime = "STRFTIME('%Y-%m-%d %H:%M:%S', status_time)";
            string strCmd = string.Format("SELECT rowid, A.device_id AS dev_id, mapping_ch_id, A.device_name AS dev_name, SourceIp, SourcePort, ip_address, port, user_name, {2} AS status_time FROM av_status_log AS A LEFT JOIN avmediaserver AS B ON A.device_id = B.DeviceId LEFT JOIN io_controllers AS C ON A.device_id = C.device_id WHERE status_time>'{0}' AND status_time<'{1}'", SqlText(startDate), SqlText(endDate), strTime);
            Debug.WriteLine(strCmd);
            if (isIO)
            {
                strCmd += string.Format(" AND event_type_id=2");
            }
            if (nvrId != "0")
            {
                if (isIO)
                {
                    strCmd += string.Format(" AND A.device_id={0}", SqlNumber(nvrId));
                }
                else
                {
                    strCmd += string.Format(" AND SourceIp = (SELECT SourceIp FROM avmediaserver WHERE DeviceId={0}) AND SourcePort = (SELECT SourcePort FROM avmediaserver WHERE DeviceId={0})", SqlNumber(nvrId));
                }
            }

            strCmd += string.Format(" ORDER BY status_time ASC LIMIT {0}", limit);
            DataTable dt = DA.GetInfoData(strCmd).Tables[0];

            string strXml = "<records>";

            // Every fetched row is counted, including rows skipped below for a missing
            // mapping_ch_id.
            IEventTotalRecords += dt.Rows.Count;

            string strIp, strPort;
            for (int rs = 0; rs < dt.Rows.Count; rs++)
            {
                DataRow dr = dt.Rows[rs];

                if (dr["mapping_ch_id"] != DBNull.Value)
                {
                    if (isIO)
                    {
                        strIp = dr["ip_address"].ToString();
                        strPort = dr["port"].ToString();
                    }
                    else
                    {
                        strIp = dr["SourceIp"].ToString();
                        strPort = dr["SourcePort"].ToString();
                    }
                    strXml +=
                        "<record>" +
                        "<rowId>" + dr["rowid"].ToString() + "</rowId>" +
                        "<deviceId>" + dr["dev_id"].ToString() + "</deviceId>" +
                        "<mappingId>" + dr["mapping_ch_id"].ToString() + "</mappingId>" +
                        "<deviceName>" + dr["dev_name"].ToString() + "</deviceName>" +
                        "<ipAddress>" + strIp + "</ipAddress>" +
                        "<port>" + strPort + "</port>" +
                        "<eventName>" + "<![CDATA[<span class='tableMainCol'>" + dr["user_name"].ToString() + "</span>]]>" + "</eventName>" +
                        "<statusTime>" + dr["status_time"].ToString() + "</statusTime>" +
                        "</record>";

                    ListEvent.Insert(0, new Event(
                                        TranslateHealthCheck(dr["user_name"].ToString(), lang),
                                        Convert.ToInt32(dr["mapping_ch_id"]),
                                        dr["dev_name"].ToString(),
                                        strIp,
                                        Convert.ToInt32(strPort),
                                        dr["status_time"].ToString()
                                        ));
                    // Example: with 48 events, five new ones push the count to 49, 50 and 51;
                    // after each insert past 50, the entries past index 49 are removed, so the
                    // oldest fall off the end.
                    if (ListEvent.Count > ALL_ROW_LIMIT)
                    {
                        ListEvent.RemoveRange(ALL_ROW_LIMIT, ListEvent.Count - ALL_ROW_LIMIT);
                    }

                }
            }

            strXml += "</records>";
        }

        #endregion

        #region NVR Log

        /// <summary>
        /// Fills ListStatus with one page of nvr_push_log rows, newest first, using the same paging
        /// arithmetic as GetEventTriggerLog. nvrId "0" lists all recorders. ListStatus is replaced
        /// by a new list rather than cleared, so references to the old list keep the old rows.
        /// </summary>
        public void GetNvrPushLog(string nvrId, string startDate, string endDate, double pagenum, int pagelimit, string lang)
        {
            string strCmd = string.Format("SELECT COUNT(rowid) FROM nvr_push_log WHERE status_time>'{0}' AND status_time<'{1}'", SqlText(startDate), SqlText(endDate));
            if (nvrId != "0")
            {
                strCmd += " AND nvr_id=" + SqlNumber(nvrId);
            }

            DataTable dtTotalrec = DA.GetInfoData(strCmd).Tables[0];

            double totalRecords = Convert.ToDouble(dtTotalrec.Rows[0]["COUNT(rowid)"].ToString());
            double totalPages = 0;

            if (totalRecords > 0)
            {
                totalPages = Math.Ceiling(totalRecords / pagelimit);
            }

            if (pagenum > totalPages)
            {
                pagenum = totalPages;
            }

            double startrec = (pagelimit * pagenum) - pagelimit;
            double endrec = startrec + pagelimit;
            if (endrec > totalRecords)
            {
                endrec = totalRecords;
            }
            endrec = pagelimit;

            string strXml = "<nvrLog>";
            strXml += "<page>" + pagenum + "</page>";
            strXml += "<totalpages>" + totalPages + "</totalpages>";
            strXml += "<totalrecords>" + totalRecords + "</totalrecords>";
            strXml += "<records>";

            IStatusPage = (int)pagenum;
            IStatusTotalPages = (int)totalPages;
            IStatusTotalRecords = (int)totalRecords;
            ListStatus = new List<Status>();

            if (totalRecords > 0)
            {
                string strTime = "DATE_FORMAT(status_time, '%Y/%m/%d %H:%i:%s')";
                if (StrDBClass.Contains("SQLite"))
                    strTime = "STRFTIME('%Y-%m-%d %H:%M:%S', status_time)";
                strCmd = string.Format("SELECT rowid, nvr_id, nvr_name, nvr_ip, nvr_port, nvr_status, ch_id, ch_num, ch_name, ch_status, {2} AS status_time FROM nvr_push_log WHERE status_time>'{0}' AND status_time<'{1}'", SqlText(startDate), SqlText(endDate), strTime);
                if (nvrId != "0")
                {
                    strCmd += " AND nvr_id=" + SqlNumber(nvrId);
                }
                strCmd += string.Format(" ORDER BY status_time DESC LIMIT {0},{1}", startrec, endrec);
                DataTable dt = DA.GetInfoData(strCmd).Tables[0];
                string status, chNum, chName;
                for (int rs = 0; rs < dt.Rows.Count; rs++)
                {
                    DataRow dr = dt.Rows[rs];
                    // ch_num "0" marks a recorder-level row: its status comes from nvr_status and
                    // the channel columns show "NVR" and "-".
                    if (dr["ch_num"].ToString() == "0")
                    {
                        status = dr["nvr_status"].ToString();
                        chNum = "NVR";
                        chName = "-";
                    }
                    else
                    {
                        status = dr["ch_status"].ToString();
                        chNum = dr["ch_num"].ToString();
                        chName = dr["ch_name"].ToString();
                    }

                    // The translated status goes into channelStatus and the Status entry, while
                    // the nvrStatus XML element keeps the untranslated column.
                    status = TranslateHealthCheck(status, lang);

                    strXml += 
                        "<record>" +
                        "<rowId>" + dr["rowid"].ToString() + "</rowId>" +
                        "<nvrId>" + dr["nvr_id"].ToString() + "</nvrId>" +
                        "<nvrName>" + dr["nvr_name"].ToString() + "</nvrName>" +
                        "<nvrIp>" + dr["nvr_ip"].ToString() + "</nvrIp>" +
                        "<nvrPort>" + dr["nvr_port"].ToString() + "</nvrPort>" +
                        "<nvrStatus>" + dr["nvr_status"].ToString() + "</nvrStatus>" +
                        "<channelId>" + dr["ch_id"].ToString() + "</channelId>" +
                        "<channelNum>" + chNum + "</channelNum>" +
                        "<channelName>" + chName + "</channelName>" +
                        "<channelStatus>" + status + "</channelStatus>" +
                        "<statusTime>" + dr["status_time"].ToString() + "</statusTime>" +
                        "</record>";

                    // nvr_port is parsed with Convert.ToInt32, so an empty port throws.
                    ListStatus.Add(new Status(status, 
                        dr["nvr_name"].ToString(), 
                        chName,
                        chNum, 
                        dr["nvr_ip"].ToString(),
                        Convert.ToInt32(dr["nvr_port"].ToString()),
                        dr["status_time"].ToString()
                        ));

                }
            }

            strXml += "</records>";
            strXml += "</nvrLog>";
        }


        /// <summary>
        /// Appends up to limit new nvr_push_log rows to the front of ListStatus, oldest fetched
        /// first so the newest ends at index 0, and trims to ALL_ROW_LIMIT. ListStatus must already
        /// exist, which GetNvrPushLog ensures. The rows are mapped the same way as in
        /// GetNvrPushLog.
        /// </summary>
        public void GetNewHealthEvents(string nvrId, string startDate, string endDate, int limit, string lang, bool isIO)
        {
            string strTime = "DATE_FORMAT(status_time, '%Y/%m/%d %H:%i:%s')";
            if (StrDBClass.Contains("SQLite"))
                strTime = "STRFTIME('%Y-%m-%d %H:%M:%S', status_time)";
            string strCmd = string.Format("SELECT rowid, nvr_id, nvr_name, nvr_ip, nvr_port, nvr_status, ch_id, ch_num, ch_name, ch_status, {2} AS status_time FROM nvr_push_log WHERE status_time>'{0}' AND status_time<'{1}'", SqlText(startDate), SqlText(endDate), strTime);
            if (nvrId != "0")
            {
                strCmd += string.Format(" AND nvr_id={0}", SqlNumber(nvrId));
            }

            strCmd += string.Format(" ORDER BY status_time ASC LIMIT {0}", limit);
            DataTable dt = DA.GetInfoData(strCmd).Tables[0];

            string strXml = "<records>";

            // Incremented by the number of fetched rows.
            IStatusTotalRecords += dt.Rows.Count;

            string status, chNum, chName;
            for (int rs = 0; rs < dt.Rows.Count; rs++)
            {
                DataRow dr = dt.Rows[rs];
                if (dr["ch_num"].ToString() == "0")
                {
                    status = dr["nvr_status"].ToString();
                    chNum = "NVR";
                    chName = "-";
                }
                else
                {
                    status = dr["ch_status"].ToString();
                    chNum = dr["ch_num"].ToString();
                    chName = dr["ch_name"].ToString();
                }

                status = TranslateHealthCheck(status, lang);

                strXml +=
                    "<record>" +
                    "<rowId>" + dr["rowid"].ToString() + "</rowId>" +
                    "<nvrId>" + dr["nvr_id"].ToString() + "</nvrId>" +
                    "<nvrName>" + dr["nvr_name"].ToString() + "</nvrName>" +
                    "<nvrIp>" + dr["nvr_ip"].ToString() + "</nvrIp>" +
                    "<nvrPort>" + dr["nvr_port"].ToString() + "</nvrPort>" +
                    "<nvrStatus>" + dr["nvr_status"].ToString() + "</nvrStatus>" +
                    "<channelId>" + dr["ch_id"].ToString() + "</channelId>" +
                    "<channelNum>" + chNum + "</channelNum>" +
                    "<channelName>" + chName + "</channelName>" +
                    "<channelStatus>" + status + "</channelStatus>" +
                    "<statusTime>" + dr["status_time"].ToString() + "</statusTime>" +
                    "</record>";

                ListStatus.Insert(0, new Status(status,
                        dr["nvr_name"].ToString(),
                        chName,
                        chNum,
                        dr["nvr_ip"].ToString(),
                        Convert.ToInt32(dr["nvr_port"].ToString()),
                        dr["status_time"].ToString()
                        ));
                if (ListStatus.Count > ALL_ROW_LIMIT)
                {
                    ListStatus.RemoveRange(ALL_ROW_LIMIT, ListStatus.Count - ALL_ROW_LIMIT);
                }
            }

            strXml += "</records>";
        }


        #endregion

        #region Helpers

        /// <summary>
        /// Builds the word table for the language (matched case-insensitively), then replaces each
        /// key as a substring, in the dictionary's enumeration order. An unknown language leaves
        /// the text unchanged, and a null lang throws on ToLower. Example for "chinese": "HDD2:Fail
        /// " becomes the HDD word, then "2:", then the Fail word and the trailing space.
        /// </summary>
        private string TranslateHealthCheck(string strTxt, string lang)
        {
            Dictionary<string, string> strDict = new Dictionary<string, string>();
            lang = lang.ToLower();
            switch (lang)
            {
                case "english": //HDD gets no translation
                    strDict.Add("Vloss", "VLOSS");
                    strDict.Add("Recover", "Recovering");
                    break;
                case "chinese":
                    strDict.Add("Offline", "離線");
                    strDict.Add("Normal", "正常");
                    strDict.Add("OK", "良好");
                    strDict.Add("Fail", "故障");
                    strDict.Add("Rebuild", "重建");
                    strDict.Add("None", "未插卡");
                    strDict.Add("Error", "錯誤");
                    strDict.Add("Full", "已滿");
                    strDict.Add("Vloss", "影像遺失");
                    strDict.Add("Recover", "影像接回");
                    strDict.Add("SD Card", "安全數位卡");
                    strDict.Add("Fan", "風扇");
                    strDict.Add("Power", "電源");
                    strDict.Add("HDD", "硬碟");
                    strDict.Add("Motion", "移動");
                    strDict.Add("Online", "在線");
                    strDict.Add("Trigger", "觸發");
                    break;
                case "czech":
                    strDict.Add("Offline", "Odpojeno");
                    strDict.Add("Normal", "Normální");
                    strDict.Add("OK", "OK");
                    strDict.Add("Fail", "Fail");
                    strDict.Add("Rebuild", "Rebuild");
                    strDict.Add("None", "None");
                    strDict.Add("Error", "Chyba");
                    strDict.Add("Full", "Full");
                    strDict.Add("Vloss", "Ztráta");
                    strDict.Add("Recover", "Obnovování");
                    strDict.Add("SD Card", "SD Card");
                    strDict.Add("Fan", "Větrák");
                    strDict.Add("Power", "Napájení");
                    strDict.Add("HDD", "HDD");
                    strDict.Add("Motion", "Pohyb");
                    strDict.Add("Online", "Online");
                    strDict.Add("Trigger", "Trigger");
                    break;
                case "french":
                    strDict.Add("Offline", "Déconnectée");
                    strDict.Add("Normal", "Normal");
                    strDict.Add("OK", "OK");
                    strDict.Add("Fail", "Fail");
                    strDict.Add("Rebuild", "Rebuild");
                    strDict.Add("None", "None");
                    strDict.Add("Error", "Erreur");
                    strDict.Add("Full", "Full");
                    strDict.Add("Vloss", "Perte vidéo");
                    strDict.Add("Recover", "Recouvrement en cours");
                    strDict.Add("SD Card", "SD Card");
                    strDict.Add("Fan", "Ventil");
                    strDict.Add("Power", "ALIM");
                    strDict.Add("HDD", "HDD");
                    strDict.Add("Motion", "Mouvement");
                    strDict.Add("Online", "En ligne");
                    strDict.Add("Trigger", "Trigger");
                    break;
                case "russian":
                    strDict.Add("Offline", "Déconnectée");
                    strDict.Add("Normal", "Обычный");
                    strDict.Add("OK", "OK");
                    strDict.Add("Fail", "Fail");
                    strDict.Add("Rebuild", "Rebuild");
                    strDict.Add("None", "None");
                    strDict.Add("Error", "Ошибка");
                    strDict.Add("Full", "Full");
                    strDict.Add("Vloss", "Потеря видеосигнала");
                    strDict.Add("Recover", "Восстановление");
                    strDict.Add("SD Card", "SD Card");
                    strDict.Add("Fan", "Вентилятор");
                    strDict.Add("Power", "Питание (PWR)");
                    strDict.Add("HDD", "HDD");
                    strDict.Add("Motion", "Движение");
                    strDict.Add("Online", "онлайн");
                    strDict.Add("Trigger", "Trigger");
                    break;
            }

            // Replacement is on substrings rather than whole words, so a key found inside a longer
            // word is replaced as well.
            foreach (var pair in strDict)
            {
                strTxt = strTxt.Replace(pair.Key, pair.Value);
            }

            return strTxt;
        }

        /// <summary>
        /// Doubling single quotes keeps the value inside the surrounding '...' literal. null is
        /// returned as null, which string.Format writes as empty.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Only text that parses as a 64-bit integer survives; anything else becomes "0". For
        /// example, "12" stays "12" and "12;x" gives "0". TryParse's default style also accepts
        /// surrounding whitespace, so " 7" gives "7".
        /// </summary>
        private static string SqlNumber(string value)
        {
            long number;
            return long.TryParse(value, out number) ? number.ToString() : "0";
        }

        /// <summary>
        /// Accepts column names such as "device_name" or "A.device_name". The + requires at least
        /// one character, so an empty string fails.
        /// </summary>
        private static bool IsSqlIdentifier(string value)
        {
            return value != null && Regex.IsMatch(value, @"^[A-Za-z0-9_.]+$");
        }

        /// <summary>
        /// Case-insensitive: "desc" gives "DESC". Any other value gives an empty string, which
        /// leaves the database's default ascending order.
        /// </summary>
        private static string SqlSortDirection(string value)
        {
            if (string.Equals(value, "DESC", StringComparison.OrdinalIgnoreCase))
                return "DESC";
            if (string.Equals(value, "ASC", StringComparison.OrdinalIgnoreCase))
                return "ASC";
            return "";
        }

        #endregion

        #region User

        // The logged-in user's name as the CMS shows it: the nickname, or the login name where it has none
        public string GetUserName(string userId)
        {
            // A non-numeric userId becomes 0 through SqlNumber. An unknown id returns an empty
            // string.
            string strCmd = string.Format("SELECT clerk_card_id, user_nickname FROM privilege_controller_user WHERE user_controller_id = {0}", SqlNumber(userId));
            DataTable dt = DA.GetInfoData(strCmd).Tables[0];
            if (dt.Rows.Count == 0)
                return "";
            // Only the nickname is trimmed; a nickname of only spaces counts as empty, so the
            // login name is used instead.
            string strName = dt.Rows[0]["user_nickname"].ToString().Trim();
            return strName != "" ? strName : dt.Rows[0]["clerk_card_id"].ToString();
        }

        #endregion

        #region OEM QA

        /// <summary>
        /// Sets StrCompany from the first cms_logo row's name, or to an empty string when the table
        /// has no rows. Unlike GetCompanyInfo, it ignores custom_ver, does not touch ImageLogo and
        /// applies no default name. A NULL name becomes an empty string through ToString.
        /// </summary>
        public void CheckOEM()
        {
            string strCmd = "SELECT logo, name, ad_url FROM cms_logo";
            DA.GetInfoData(strCmd);
            DataSet ds = DA.GetInfoData(strCmd);
            this.StrCompany = "";
            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    this.StrCompany = dr["name"].ToString();
                }
            }
        }
        #endregion
    }
}
