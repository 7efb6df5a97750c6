/*
 * Keeps the database's recording setup for each device in step with the cameras and with a remote
 * recording server. InsertRecord is the main path. It removes any earlier record rows for the
 * device and, for cameras that are not DVR, NVR or fisheye, asks the camera's capability CGI which
 * features it has. From that it chooses a full and a scaled stream path and inserts both into
 * record_stream straight away. It then queues the record_info insert and the StreamingURL update
 * in a shared SQL list, which one of four Save*ProfileList methods extends with a profiles XML
 * update and runs as a single batch. Other methods read stream ids back from record_info to delete
 * or toggle recording, grab a JPEG snapshot, check whether the remote recorder holds footage for a
 * time window, download recordings or config files, and push device events to the connected
 * clients.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace VMS
{
    /// <summary>
    /// CMS_Controller - handle UI events and provides interface for User Page and Camera Page
    /// </summary>
    public partial class Controller
    {
        /// <summary>
        /// Loads IMaxRecord from the first system_config row, going through DALite rather than DA;
        /// with no table or no row IMaxRecord keeps its current value, and Int32.Parse throws if
        /// the column text is not a whole number.
        /// </summary>
        public void GetMaxRecord()
        {
            string strSQL = "SELECT maxDevicesInRecord FROM system_config";
            DataSet ds = DALite.GetInfoData(strSQL);

            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];

                if (dt.Rows.Count > 0)
                {
                    DataRow row = dt.Rows[0];

                    // A DBNull column becomes "" through ToString, so a null maxDevicesInRecord
                    // ends in a FormatException here.
                    IMaxRecord = Int32.Parse(row["maxDevicesInRecord"].ToString());
                }
            }
        }
        /// <summary>
        /// Only the first record_info row for the device is used, and nothing happens when the
        /// device has no record_info row.
        /// </summary>
        public void DeleteRecord(Device device)
        {
            string strSQL = String.Format("SELECT stream_id FROM record_info WHERE device_id = '{0}'", EscapeSqlValue(device.DeviceId));
            DataTable dt = DA.GetInfoData(strSQL).Tables[0];

            if (dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];

                // The stream row goes first, while its stream_id can still be read from
                // record_info; the record_info row is deleted next, and then the device's
                // StreamingURL is cleared so avmediaserver no longer points at the removed stream.
                strSQL = String.Format("DELETE FROM record_stream WHERE stream_id = {0}", row["stream_id"].ToString());
                DA.UpdateInfoData(strSQL);

                strSQL = String.Format("DELETE FROM record_info WHERE device_id = '{0}'", EscapeSqlValue(device.DeviceId));
                DA.UpdateInfoData(strSQL);

                strSQL = String.Format("UPDATE avmediaserver SET StreamingURL=NULL WHERE DeviceId='{0}'", EscapeSqlValue(device.DeviceId));
                DA.UpdateInfoData(strSQL);
            }
        }
        /// <summary>
        /// Rebuilds a device's recording entry from scratch. It clears any existing rows, works out
        /// a full and a scaled stream path, inserts both into record_stream, and hands listSQL on
        /// to a Save*ProfileList method. The record_info insert and the StreamingURL update run
        /// only when that method executes the batch.
        /// </summary>
        public void InsertRecord(int deviceId, String deviceIp, String devicePort, String deviceChannel, String deviceModelName, String isNVR, String isDVR, bool isOnline)
        {
            List<String> listSQL = new List<String>();

            //Check if exists before adding
            String strSQL = String.Format("SELECT stream_id FROM record_info WHERE device_id = {0}", deviceId);
            DataTable dt = DA.GetInfoData(strSQL).Tables[0];

            if (dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];

                strSQL = String.Format("DELETE FROM record_stream WHERE stream_id = {0}", row["stream_id"].ToString());
                listSQL.Add(strSQL);

                strSQL = String.Format("DELETE FROM record_info WHERE device_id = {0}", deviceId);
                listSQL.Add(strSQL);

                strSQL = String.Format("UPDATE avmediaserver SET StreamingURL=NULL WHERE DeviceId={0}", deviceId);
                listSQL.Add(strSQL);

                // The clean-up batch runs at once and the list is cleared, so that the statements
                // queued later are not mixed with these deletes and the final batch holds only the
                // new inserts.
                DA.UpdateBatchInfoData(listSQL);
                listSQL.Clear();
            }

            // Stays {"false"} whenever the capability probe is skipped (fisheye, DVR or NVR).
            // Later code checks element 0 against "false" to tell that no probe reply exists.
            String[] resultArray = {"false"};

            String streamUrl = "/";
            String scaledStreamUrl = "/";

            if (deviceModelName.ToLower().Contains("fish"))
            {
                streamUrl += "stream1";
                scaledStreamUrl += "stream1";
            }
            else
            {
                String capFunction = "";
                int repeatCount = 0;

                // Only a device that is neither DVR nor NVR is probed. The reply is split into
                // lines, and a first line of "0" is treated as success.
                if (isDVR == "0" && isNVR == "0")
                {
                    resultArray = GetResultFromConfigCGI(deviceIp, devicePort, "admin", "admin", "cgi-bin/nobody/Capability.cgi", "get", "", 2000).Split('\n');

                    // The call is made at most three times in all, the first call plus two
                    // retries, and it stops as soon as the first line is "0". After three failures
                    // the last reply is kept, even if it is an error.
                    while (resultArray[0] != "0" && repeatCount < 2)
                    {
                        resultArray = GetResultFromConfigCGI(deviceIp, devicePort, "admin", "admin", "cgi-bin/nobody/Capability.cgi", "get", "", 2000).Split('\n');
                        repeatCount++;
                    }
                }

                // Looks for the first line of the form "Capability.Function=value" and keeps the
                // value. For example, "Capability.Function=Profile,Audio" makes capFunction
                // "Profile,Audio", which then selects the profile1/profile2 paths below.
                if (resultArray[0] != "false")
                {
                    for (int i = 0; i < resultArray.Length; i++)
                    {
                        if (resultArray[i].Split('=')[0] == "Capability.Function")
                        {
                            capFunction = resultArray[i].Split('=')[1];
                            break;
                        }
                    }
                }

                // DVR and NVR paths are built from the channel text. For a DVR on channel "3"
                // whose model is not in the list, streamUrl becomes
                // "/live/video_audio/h264/record/ch3_ch3" and scaledStreamUrl becomes
                // "/live/video_audio/h264/pc/ch3_ch3".
                if (isDVR == "1")
                {
                    // Channel "0" has its own shape: the listed models get the fixed pair
                    // "ch0_ch1", and all other models get a single shared path with no record/pc
                    // split.
                    if (deviceChannel == "0")
                    {
                        if (deviceModelName.Contains("AVC792PV") || deviceModelName.Contains("KPD679B")
                            || deviceModelName.Contains("AVC798") || deviceModelName.Contains("STYLE1_AVD746B"))
                        {
                            streamUrl += "live/h264_ulaw/record/ch0_ch1";
                            scaledStreamUrl += "live/h264_ulaw/pc/ch0_ch1";
                        }
                        else
                        {
                            streamUrl += "live/video_audio/h264";
                            scaledStreamUrl += "live/video_audio/h264";
                        }
                    }
                    else
                    {
                        // This model list has one more entry than the channel-0 list above, so
                        // that model takes the h264_ulaw paths only on a channel other than 0.
                        if (deviceModelName.Contains("AVC792PV") || deviceModelName.Contains("AVT208") || deviceModelName.Contains("KPD679B")
                            || deviceModelName.Contains("AVC798") || deviceModelName.Contains("STYLE1_AVD746B"))
                        {
                            streamUrl += "live/h264_ulaw/record/ch" + deviceChannel + "_ch" + deviceChannel;
                            scaledStreamUrl += "live/h264_ulaw/pc/ch" + deviceChannel + "_ch" + deviceChannel;
                        }
                        else
                        {
                            streamUrl += "live/video_audio/h264/record/ch" + deviceChannel + "_ch" + deviceChannel;
                            scaledStreamUrl += "live/video_audio/h264/pc/ch" + deviceChannel + "_ch" + deviceChannel;
                        }
                    }
                }
                else if (isNVR == "1")
                {
                    streamUrl += "live/video_audio/h264/record/ch" + deviceChannel + "_ch" + deviceChannel;
                    scaledStreamUrl += "live/video_audio/h264/pc/ch" + deviceChannel + "_ch" + deviceChannel;
                }
                else if (capFunction.Contains("Profile"))
                {
                    streamUrl += "live/video_audio/profile1";
                    scaledStreamUrl += "live/video_audio/profile2";
                }
                else if (capFunction.Contains("ResolutionIndependent"))
                {
                    streamUrl += "live/h264_ulaw/SXGA";
                    scaledStreamUrl += "live/h264_ulaw/VGA";
                }
                else
                {
                    streamUrl += "live/h264_ulaw";
                    scaledStreamUrl += "live/h264_ulaw";
                }
            }

            strSQL = String.Format("INSERT INTO record_stream (stream_url) VALUES ('{0}');", EscapeSqlValue(streamUrl));
            // The id that AddInfoData returns is replaced straight away by the largest stream_id
            // in record_stream, read back right after the insert. The same is done for the scaled
            // stream below.
            int streamId = DA.AddInfoData(strSQL);

            strSQL = "SELECT MAX(stream_id) AS lastId FROM record_stream";
            streamId = Int32.Parse(DA.GetInfoData(strSQL).Tables[0].Rows[0]["lastId"].ToString());

            strSQL = String.Format("INSERT INTO record_stream (stream_url) VALUES ('{0}');", EscapeSqlValue(scaledStreamUrl));
            int scaledStreamId = DA.AddInfoData(strSQL);

            strSQL = "SELECT MAX(stream_id) AS lastId FROM record_stream";
            scaledStreamId = Int32.Parse(DA.GetInfoData(strSQL).Tables[0].Rows[0]["lastId"].ToString());

            // avmediaserver is given the scaled path, not the full one. Like the record_info
            // insert below, this statement is only queued and runs in the profile method's batch.
            strSQL = String.Format("UPDATE avmediaserver SET StreamingURL='{1}' WHERE DeviceId={0}", deviceId, EscapeSqlValue(scaledStreamUrl));
            listSQL.Add(strSQL);

            // record_info links the device to both stream ids and to the current recording
            // directory, and it starts with a NULL snapshot. This insert comes before the profile
            // method's UPDATE in the same batch, so that UPDATE finds the row.
            strSQL = "INSERT INTO record_info (device_id, output_dir, snapshot, stream_id, scaled_stream_id) " +
                "VALUES ('" + deviceId + "', '" + EscapeSqlPath(this.StrRecDir) + "', NULL, '" + streamId + "', '" + scaledStreamId + "')";
            listSQL.Add(strSQL);

            // The order of these branches matches the order used to choose the stream path above:
            // fisheye first, then DVR, then NVR, then everything else.
            if (deviceModelName.ToLower().Contains("fish"))
            {
                SaveFishEyeProfileList(deviceId, listSQL);
            }
            else if (isDVR == "1")
            {
                SaveDVRProfileList(deviceId, listSQL);
            }
            else if (isNVR == "1")
            {
                SaveNVRProfileList(deviceId, resultArray, listSQL);
            }
            else
            {
                SaveProfileList(deviceId, resultArray, listSQL);
            }
        }
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; for example
        /// "it's" becomes "it''s". A null value comes back as null, and String.Format writes that
        /// as an empty string.
        /// </summary>
        private static String EscapeSqlValue(String value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// Builds the profiles XML for a probed camera from its capability reply lines, appends the
        /// record_info UPDATE to listSQL, and runs the whole batch. If the reply's first line is
        /// not "0", it stores an empty "&lt;profiles&gt;&lt;/profiles&gt;".
        /// </summary>
        private void SaveProfileList(int deviceId, String[] cgiResult, List<String> listSQL)
        {
            // These arrays start with four null entries. They are replaced only if the matching
            // line appears before the Profile.Count line, because the scan stops at that line.
            String[] formatList = new String[4];
            String[] resolutionList = new String[4];
            String[] sizeList = new String[4];

            int profileCount = 0;
            int startIndex = 0;

            String profileListXML = "<profiles>";

            if (cgiResult[0] != "false" && cgiResult[0] == "0")
            {
                for (int i = 0; i < cgiResult.Length; i++)
                {
                    if (cgiResult[i].Split('=')[0] == "Capability.Video.Format")
                    {
                        formatList = cgiResult[i].Split('=')[1].Split(',');
                    }
                    else if (cgiResult[i].Split('=')[0] == "Capability.Video.Resolution")
                    {
                        resolutionList = cgiResult[i].Split('=')[1].Split(',');
                    }
                    else if (cgiResult[i].Split('=')[0] == "Capability.Video.Size")
                    {
                        sizeList = cgiResult[i].Split('=')[1].Split(',');
                    }
                    else if (cgiResult[i].Split('=')[0] == "Capability.Video.Profile.Count")
                    {
                        // Profile lines are expected to come right after the count line.
                        // startIndex marks the first of them.
                        profileCount = Int32.Parse(cgiResult[i].Split('=')[1]);
                        startIndex = i + 1;
                        break;
                    }
                }

                if (profileCount != 0)
                {
                    int j = startIndex;
                    // Each profile is given three lines (Format, Quality, Resolution). The walk
                    // stops after 3 × count lines, or once every profile number has been seen,
                    // whichever comes first.
                    int end = (profileCount * 3) + startIndex;
                    int profileNum = 1;
                    bool shouldAddElement = true;

                    String profileName = "";
                    String quality = "";
                    String size = "";

                    while (j < end && profileNum <= profileCount)
                    {
                        // Only lines for the current profile number match. Any other line is
                        // skipped but still uses up one of the 3 × count slots.
                        if (cgiResult[j].Split('=')[0] == "Capability.Video.Profile" + profileNum + ".Format")
                        {
                            // A profile whose format is not H264 turns off shouldAddElement, so
                            // its Quality and Resolution lines add nothing. For example,
                            // Profile1.Format=H264, Quality=High, Resolution=1280x720 gives
                            // "<profile><profileName>Profile1</profileName><quality>High</quality><size>1280x720</size></profile>".
                            if (cgiResult[j].Split('=')[1] == "H264")
                            {
                                profileListXML += "<profile>";
                                profileListXML += "<profileName>Profile" + profileNum + "</profileName>";
                                profileName = "Profile" + profileNum;
                                shouldAddElement = true;
                            }
                            else
                                shouldAddElement = false;
                        }
                        else if (cgiResult[j].Split('=')[0] == "Capability.Video.Profile" + profileNum + ".Quality")
                        {
                            if (shouldAddElement)
                            {
                                profileListXML += "<quality>" + cgiResult[j].Split('=')[1] + "</quality>";
                                quality = cgiResult[j].Split('=')[1];
                            }
                        }
                        else if (cgiResult[j].Split('=')[0] == "Capability.Video.Profile" + profileNum + ".Resolution")
                        {
                            if (shouldAddElement)
                            {
                                profileListXML += "<size>" + cgiResult[j].Split('=')[1] + "</size>";
                                size = cgiResult[j].Split('=')[1];

                                profileListXML += "</profile>";
                            }

                            // The Resolution line closes a profile and moves to the next number,
                            // whether or not that profile was added. A profile with no Resolution
                            // line therefore holds back every profile after it.
                            profileNum++;
                        }

                        j++;
                    }
                }
                else
                {
                    // When the reply has no profile count, the profiles come from the Size list if
                    // one was read, otherwise from the Resolution list. sizeList[0] is null only
                    // when no Size line was found.
                    int j = 0;

                    if (sizeList.Length != 0 && sizeList[0] != null)
                    {
                        while (j < sizeList.Length)
                        {
                            profileListXML += "<profile>";
                            // Each Size entry is expected in "name:size" form. For example,
                            // "VGA:640x480" gives the name "VGA" and the size "640x480". An entry
                            // with no colon makes the [1] index throw.
                            profileListXML += "<profileName>" + sizeList[j].Split(':')[0] + "</profileName>";
                            profileListXML += "<quality>-</quality>";
                            profileListXML += "<size>" + sizeList[j].Split(':')[1] + "</size>";
                            profileListXML += "</profile>";

                            j++;
                        }
                    }
                    else
                    {
                        while (j < resolutionList.Length)
                        {
                            profileListXML += "<profile>";
                            profileListXML += "<profileName>" + resolutionList[j] + "</profileName>";
                            profileListXML += "<quality>-</quality>";
                            profileListXML += "<size>-</size>";
                            profileListXML += "</profile>";

                            j++;
                        }
                    }
                }
            }

            profileListXML += "</profiles>";

            // The XML is escaped before it is placed in the literal because values from the camera
            // are copied into it. The batch runs here, together with the record_info insert that
            // InsertRecord queued.
            String strSQL = String.Format("UPDATE record_info SET profiles = '{0}' WHERE device_id = {1}", EscapeSqlValue(profileListXML), deviceId);
            listSQL.Add(strSQL);
            DA.UpdateBatchInfoData(listSQL);
        }
        /// <summary>
        /// Builds the profiles XML for an NVR channel using the fixed names Record, Sub and Mobile
        /// Stream, then runs the batch. InsertRecord never probes an NVR, so from there cgiResult
        /// is {"false"} and the fixed three-profile list in the last branch is what gets stored.
        /// </summary>
        private void SaveNVRProfileList(int deviceId, String[] cgiResult, List<String> listSQL)
        {
            String[] resolutionList = new String[4];

            int profileCount = 0;
            int startIndex = 0;

            String profileListXML = "<profiles>";

            if (cgiResult[0] != "false")
            {
                for (int i = 0; i < cgiResult.Length; i++)
                {
                    if (cgiResult[i].Split('=')[0] == "Capability.Video.Size")
                    {
                        // For NVR replies the Size list is read, and it is kept in resolutionList.
                        resolutionList = cgiResult[i].Split('=')[1].Split(',');
                    }
                    else if (cgiResult[i].Split('=')[0] == "Capability.Video.Profile.Count")
                    {
                        profileCount = Int32.Parse(cgiResult[i].Split('=')[1]);
                        startIndex = i + 1;
                        break;
                    }
                }

                String quality = "";
                String size = "-";

                if (profileCount != 0)
                {
                    int j = startIndex;
                    int end = (profileCount * 3) + startIndex;
                    int profileNum = 1;
                    bool shouldAddElement = true;

                    while (j < end)
                    {
                        // The walk ends once profileNum passes count − 1, so the last profile in
                        // the reply is never written. For example, a count of 4 writes profiles 1
                        // to 3 at most.
                        if (profileNum > profileCount - 1)
                            break;
                        else
                        {
                            if (cgiResult[j].Split('=')[0] == "Capability.Video.Profile" + profileNum + ".Format")
                            {
                                if (cgiResult[j].Split('=')[1] == "H264")
                                {
                                    profileListXML += "<profile>";

                                    // Profile numbers above 3 would open a <profile> with no name,
                                    // but the count − 1 limit and the names chosen here cover 1 to
                                    // 3.
                                    if (profileNum == 1)
                                    {
                                        profileListXML += "<profileName>Record Stream</profileName>";
                                    }
                                    else if (profileNum == 2)
                                    {
                                        profileListXML += "<profileName>Sub Stream</profileName>";
                                    }
                                    else if (profileNum == 3)
                                    {
                                        profileListXML += "<profileName>Mobile Stream</profileName>";
                                    }

                                    shouldAddElement = true;
                                }
                                else
                                    shouldAddElement = false;
                            }
                            else if (cgiResult[j].Split('=')[0] == "Capability.Video.Profile" + profileNum + ".Quality")
                            {
                                if (shouldAddElement)
                                {
                                    profileListXML += "<quality>" + cgiResult[j].Split('=')[1] + "</quality>";
                                    quality = cgiResult[j].Split('=')[1];
                                }
                            }
                            else if (cgiResult[j].Split('=')[0] == "Capability.Video.Profile" + profileNum + ".Resolution")
                            {
                                if (shouldAddElement)
                                {
                                    profileListXML += "<size>" + cgiResult[j].Split('=')[1] + "</size>";
                                    size = cgiResult[j].Split('=')[1];

                                    profileListXML += "</profile>";
                                }

                                profileNum++;
                            }

                            j++;
                        }
                    }
                }
                else
                {
                    // Fallback without a profile count: index 1 of the Size list is skipped.
                    // Indexes 0, 2 and 3 become Record, Sub and Mobile Stream. Any index past 3
                    // gets a profile with no name.
                    int j = 0;

                    while (j < resolutionList.Length)
                    {
                        if (j != 1)
                        {
                            profileListXML += "<profile>";

                            if (j == 0)
                            {
                                profileListXML += "<profileName>Record Stream</profileName>";
                            }
                            else if (j == 2)
                            {
                                profileListXML += "<profileName>Sub Stream</profileName>";
                            }
                            else if (j == 3)
                            {
                                profileListXML += "<profileName>Mobile Stream</profileName>";
                            }

                            profileListXML += "<quality>-</quality>";
                            quality = "-";

                            // A null entry keeps the size from the previous profile, which starts
                            // as "-". Otherwise the part after ':' is used, so "main:1920x1080"
                            // gives "1920x1080".
                            if (resolutionList[j] != null)
                                size = resolutionList[j].Split(':')[1];

                            profileListXML += "<size>" + size + "</size>";

                            profileListXML += "</profile>";
                        }

                        j++;
                    }
                }
            }
            else
            {
                profileListXML += "<profile>";
                profileListXML += "<profileName>Record Stream</profileName>";
                profileListXML += "<quality>-</quality>";
                profileListXML += "<size>-</size>";
                profileListXML += "</profile>";

                profileListXML += "<profile>";
                profileListXML += "<profileName>Sub Stream</profileName>";
                profileListXML += "<quality>-</quality>";
                profileListXML += "<size>-</size>";
                profileListXML += "</profile>";

                profileListXML += "<profile>";
                profileListXML += "<profileName>Mobile Stream</profileName>";
                profileListXML += "<quality>-</quality>";
                profileListXML += "<size>-</size>";
                profileListXML += "</profile>";
            }

            profileListXML += "</profiles>";

            String strSQL = String.Format("UPDATE record_info SET profiles = '{0}' WHERE device_id = {1}", EscapeSqlValue(profileListXML), deviceId);
            listSQL.Add(strSQL);
            DA.UpdateBatchInfoData(listSQL);
        }
        /// <summary>
        /// Stores a fixed three-profile list for a DVR channel and runs the batch. The XML is a
        /// constant with no quotes, so it goes into the literal as it is.
        /// </summary>
        private void SaveDVRProfileList(int deviceId, List<String> listSQL)
        {
            String profileListXML = "<profiles>";

            profileListXML += "<profile>";
            profileListXML += "<profileName>Record Stream</profileName>";
            profileListXML += "<quality>-</quality>";
            profileListXML += "<size>-</size>";
            profileListXML += "</profile>";

            profileListXML += "<profile>";
            profileListXML += "<profileName>Sub Stream</profileName>";
            profileListXML += "<quality>-</quality>";
            profileListXML += "<size>-</size>";
            profileListXML += "</profile>";

            profileListXML += "<profile>";
            profileListXML += "<profileName>Mobile Stream</profileName>";
            profileListXML += "<quality>-</quality>";
            profileListXML += "<size>-</size>";
            profileListXML += "</profile>";

            profileListXML += "</profiles>";

            String strSQL = String.Format("UPDATE record_info SET profiles = '{0}' WHERE device_id = {1}", profileListXML, deviceId);
            listSQL.Add(strSQL);
            DA.UpdateBatchInfoData(listSQL);
        }
        /// <summary>
        /// A fisheye device always gets one profile, "Stream1", to match the "/stream1" path chosen
        /// in InsertRecord. This method then runs the batch.
        /// </summary>
        private void SaveFishEyeProfileList(int deviceId, List<String> listSQL)
        {
            String profileListXML = "<profiles><profile><profileName>Stream1</profileName><quality>-</quality><size>-</size></profile></profiles>";

            String strSQL = String.Format("UPDATE record_info SET profiles = '{0}' WHERE device_id = {1}", profileListXML, deviceId);
            listSQL.Add(strSQL);
            DA.UpdateBatchInfoData(listSQL);
        }

        /// <summary>
        /// Fetches one JPEG frame from the device and stores it in record_info.snapshot as base64.
        /// Reading the avmediaserver row is outside the try, so a missing device row throws to the
        /// caller. Any error in the HTTP part is swallowed, and the old snapshot stays as it was.
        /// </summary>
        public void GetSnapshotImageByCGI(int deviceId, String isNVR, String isDVR)
        {
            String snapshotImageBase64 = "";

            String strSQL = "SELECT SourceIp, SourcePort, SourceUserId, SourceUserPw, SourceCh FROM avmediaserver WHERE DeviceId = " + deviceId;
            DataRow deviceInfoRow = DA.GetInfoData(strSQL).Tables[0].Rows[0];

            // The basic template has no {4} or {5}, and String.Format ignores the extra arguments
            // passed below. The NVR and DVR templates use them for the channel and the fixed
            // resolution text "D1".
            String strURL = "http://{0}:{1}@{2}:{3}/cgi-bin/guest/Video.cgi?media=JPEG";

            if (isNVR == "1")
            {
                strURL = "http://{0}:{1}@{2}:{3}/cgi-bin/guest/Video.cgi?media=JPEG&operate=redirect&nvr_channel={4}&resolution={5}";
            }
            else if (isDVR == "1")
            {
                strURL = "http://{0}:{1}@{2}:{3}/cgi-bin/guest/Video.cgi?media=JPEG&operate=redirect&channel={4}&resolution={5}";
            }

            try
            {
                //has a digest-based authentication challenge
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(String.Format(strURL, deviceInfoRow["SourceUserId"], deviceInfoRow["SourceUserPw"], deviceInfoRow["SourceIp"], deviceInfoRow["SourcePort"], deviceInfoRow["SourceCh"].ToString().Substring(3), "D1"));
                request.Timeout = 5000;
                request.Method = "GET";
                // The credentials are also set on the request itself, so a digest challenge from
                // the device can be answered; the user info in the URL is not enough for that.
                request.Credentials = new NetworkCredential(deviceInfoRow["SourceUserId"].ToString(), deviceInfoRow["SourceUserPw"].ToString());

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                System.Drawing.Image image = System.Drawing.Image.FromStream(response.GetResponseStream());

                // The frame is decoded and then saved again as JPEG before encoding. Base64 text
                // uses only letters, digits, '+', '/' and '=', so it needs no quote escaping in
                // the UPDATE.
                snapshotImageBase64 = this.ImageToBase64(image, System.Drawing.Imaging.ImageFormat.Jpeg);
                response.Close();

                strSQL = String.Format("UPDATE record_info SET snapshot = '{0}' WHERE device_id = {1}", snapshotImageBase64, deviceId);
                DA.UpdateInfoData(strSQL);
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Saves the image into a memory buffer in the given format and returns that buffer as a
        /// base64 string.
        /// </summary>
        private String ImageToBase64(System.Drawing.Image image, System.Drawing.Imaging.ImageFormat format)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // Convert Image to byte[]
                image.Save(ms, format);
                byte[] imageBytes = ms.ToArray();

                // Convert byte[] to Base64 String
                return Convert.ToBase64String(imageBytes);
            }
        }
        /// <summary>
        /// Sets is_recording on the device's main record_stream row to iRecording. The scaled
        /// stream row is not changed.
        /// </summary>
        public void ToggleRecord(Device device, int iRecording)
        {
            // IndexOf uses the Device equality rules. A device not found in ListDevice gives -1,
            // and the indexer then throws.
            int index = ListDevice.IndexOf(device);

            // Clearing the status means the next UpdateRecStatus run sets it to "Stop", as long as
            // the device still has stream ids.
            ListDevice[index].DeviceRecStatus = "";

            String strSQL = String.Format("SELECT stream_id FROM record_info WHERE device_id = '{0}'", EscapeSqlValue(device.DeviceId));
            DataTable dt = DA.GetInfoData(strSQL).Tables[0];

            if (dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];

                strSQL = String.Format("UPDATE record_stream SET is_recording = {1} WHERE stream_id = {0}", row["stream_id"].ToString(), iRecording);
                DA.UpdateInfoData(strSQL);
            }
        }

        /// <summary>
        /// Asks the remote recorder for the device's recordings on the day given by the text of
        /// strBeginTime before its first space. It returns {"1", start, end} for the part of the
        /// requested window that has footage, or {"0", "", ""}. The time strings use the form
        /// "yyyy/MM/dd HH:mm:ss".
        /// </summary>
        public String[] IsBackupAvailable(String deviceId, String strBeginTime, DateTime beginTime, DateTime endTime)
        {
            String strSQL = "SELECT stream_id FROM record_info WHERE device_id = '" + EscapeSqlValue(deviceId) + "'";

            DataSet ds = DA.GetInfoData(strSQL);

            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];

                if (dt.Rows.Count > 0)
                {
                    DataRow row = dt.Rows[0];
                    String strStreamId = row["stream_id"].ToString();
                    // The query needs record_info to have a row for the device, but the stream_id
                    // read here is not part of the request. The key sent is the device id, with
                    // SubKey 0.
                    String recordData = RecordCGI(StrRemoteRecordIp, StrRemoteRecordPort, String.Format("SearchRecordByDay.cgi?Key={0},SubKey={1},Date={2}", deviceId, "0", strBeginTime.Split(' ')[0]));

                    if (recordData == "false")
                        return new String[] { "0", "", "" };

                    XmlDocument doc = new XmlDocument();
                    // With no resolver set, LoadXml fetches no external DTDs or entities. Any
                    // reply other than "false" must be well-formed XML, or LoadXml throws to the
                    // caller.
                    doc.XmlResolver = null;
                    doc.LoadXml(recordData);

                    XmlNodeList elemList = doc.GetElementsByTagName("RecordData");

                    // Four passes run in order of preference, and each returns the first matching
                    // RecordData segment in document order. This first pass looks for a segment
                    // that holds the whole window and returns the window unchanged.
                    foreach (XmlNode node in elemList)
                    {
                        String recBegin = node.Attributes["Begin"].Value;
                        String recEnd = node.Attributes["End"].Value;

                        DateTime recBeginTime = DateTime.Parse(recBegin);
                        DateTime recEndTime = DateTime.Parse(recEnd);
                        // Only the segment's start is cut down to whole seconds, so a start of
                        // 10:00:00.7 counts as 10:00:00 and a request starting at 10:00:00 is
                        // still inside it.
                        recBeginTime = Truncate(recBeginTime, TimeSpan.FromSeconds(1));

                        if (beginTime >= recBeginTime && endTime <= recEndTime)
                        {
                            return new String[] { "1", beginTime.ToString("yyyy/MM/dd HH:mm:ss"), endTime.ToString("yyyy/MM/dd HH:mm:ss") };
                        }
                    }
                    
                    // Second pass: the window starts inside a segment but runs past its end. The
                    // end is clipped to that end, so a request for 10:05–10:20 against 10:00–10:15
                    // gives 10:05–10:15.
                    foreach (XmlNode node in elemList)
                    {
                        String recBegin = node.Attributes["Begin"].Value;
                        String recEnd = node.Attributes["End"].Value;

                        DateTime recBeginTime = DateTime.Parse(recBegin);
                        DateTime recEndTime = DateTime.Parse(recEnd);
                        recBeginTime = Truncate(recBeginTime, TimeSpan.FromSeconds(1));

                        if (beginTime >= recBeginTime &&
                            beginTime < recEndTime && endTime > recEndTime)
                        {
                            return new String[] { "1", beginTime.ToString("yyyy/MM/dd HH:mm:ss"), recEndTime.ToString("yyyy/MM/dd HH:mm:ss") };
                        }
                    }

                    // Third pass: the window starts before a segment and ends inside it. The start
                    // is moved up to the segment's start, so 09:50–10:10 against 10:00–10:15 gives
                    // 10:00–10:10.
                    foreach (XmlNode node in elemList)
                    {
                        String recBegin = node.Attributes["Begin"].Value;
                        String recEnd = node.Attributes["End"].Value;

                        DateTime recBeginTime = DateTime.Parse(recBegin);
                        DateTime recEndTime = DateTime.Parse(recEnd);
                        recBeginTime = Truncate(recBeginTime, TimeSpan.FromSeconds(1));

                        if (beginTime < recBeginTime &&
                            endTime <= recEndTime && endTime > recBeginTime)
                        {
                            return new String[] { "1", recBeginTime.ToString("yyyy/MM/dd HH:mm:ss"), endTime.ToString("yyyy/MM/dd HH:mm:ss") };
                        }
                    }

                    // Fourth pass: the window covers a whole segment, and that segment's own
                    // bounds are returned. Only one segment is reported, even when several fall
                    // inside the window.
                    foreach (XmlNode node in elemList)
                    {
                        String recBegin = node.Attributes["Begin"].Value;
                        String recEnd = node.Attributes["End"].Value;

                        DateTime recBeginTime = DateTime.Parse(recBegin);
                        DateTime recEndTime = DateTime.Parse(recEnd);
                        recBeginTime = Truncate(recBeginTime, TimeSpan.FromSeconds(1));

                        if (beginTime < recBeginTime && endTime > recEndTime)
                        {
                            return new String[] { "1", recBeginTime.ToString("yyyy/MM/dd HH:mm:ss"), recEndTime.ToString("yyyy/MM/dd HH:mm:ss") };
                        }
                    }
                }
            }

            return new String[] { "0", "", "" };
        }

        /// <summary>
        /// Rounds a time down to a whole multiple of timeSpan by taking away the leftover ticks.
        /// For example, 10:00:00.7 with one second loses 7,000,000 ticks and becomes 10:00:00. A
        /// zero span is returned unchanged, because the modulo would otherwise divide by zero.
        /// </summary>
        public DateTime Truncate(DateTime dateTime, TimeSpan timeSpan)
        {
            if (timeSpan == TimeSpan.Zero) return dateTime;
            return dateTime.AddTicks(-(dateTime.Ticks % timeSpan.Ticks));
        }

        /// <summary>
        /// Sends an unauthenticated GET to the recorder with a 2-second timeout and returns the
        /// whole body, decoded with the system default encoding. Any exception becomes the text
        /// "false", which callers check for, so a body that is exactly "false" looks the same as a
        /// failure.
        /// </summary>
        public String RecordCGI(String strIp, String strPort, String strCGICommand)
        {
            try
            {
                ASCIIEncoding encoding = new ASCIIEncoding();

                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(string.Format("http://{0}:{1}/{2}", strIp, strPort, strCGICommand));
                request.Timeout = 2000;
                request.Method = "GET";

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                System.IO.StreamReader responseContent = new System.IO.StreamReader(response.GetResponseStream(), Encoding.Default);
                return responseContent.ReadToEnd();
            }
            catch (Exception)
            {
                return "false";
            }
        }
        /// <summary>
        /// Downloads a recording from the recorder into strPath with ".avi" added, replacing any
        /// file of that name. It returns "true" or "false" as text and logs the exception message
        /// on failure.
        /// </summary>
        public String BackupRecordCGI(String strIp, String strPort, String strCGICommand, String strPath)
        {
            try
            {
                ASCIIEncoding encoding = new ASCIIEncoding();

                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(string.Format("http://{0}:{1}/{2}", strIp, strPort, strCGICommand));
                request.Timeout = 2000;
                request.Method = "GET";

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                using (Stream output = File.Create(strPath + ".avi"))
                {
                    CopyStream(response.GetResponseStream(), output);
                }

                return "true";
            }
            catch (Exception ex)
            {
                Debug.WriteLine("EXCEPTION IN BackupRecordCGI: " + ex.Message);
                return "false";
            }
        }

        /// <summary>
        /// Rebuilds ListFolderGroup in place when it already exists, so any code holding the list
        /// sees the new contents. It gets one entry per distinct record_info output_dir with its
        /// device count, and leaves out null directories and the current StrRecDir.
        /// </summary>
        public void LoadFolderGroupList()
        {
            if (ListFolderGroup == null)
                ListFolderGroup = new List<FolderGroup>();
            else
                ListFolderGroup.Clear();

            String strSQL = "SELECT output_dir, COUNT(output_dir) AS thecount FROM record_info GROUP BY output_dir";
            DataTable dt = DA.GetInfoData(strSQL).Tables[0];

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow row = dt.Rows[i];

                if (row["output_dir"] != DBNull.Value)
                {
                    // Doubled backslashes in the stored path become single ones, so the path can
                    // be compared with StrRecDir. GetDeviceIDByRecFolder reverses this step for
                    // MySQL.
                    String strOutputDir = row["output_dir"].ToString().Replace("\\\\", "\\");

                    if (strOutputDir != this.StrRecDir)
                        ListFolderGroup.Add(new FolderGroup(strOutputDir, Convert.ToInt32(row["thecount"])));
                }
            }
        }
        /// <summary>
        /// Returns the device ids whose output_dir equals strPath. It is the reverse of a
        /// LoadFolderGroupList entry: on MySQL each backslash is doubled first, so "D:\rec" is
        /// searched as "D:\\rec", and quotes are then escaped.
        /// </summary>
        public List<int> GetDeviceIDByRecFolder(String strPath)
        {
            List<int> idList = new List<int>();

            if (this.StrDBClass.Contains("MySQL")) strPath = strPath.Replace("\\", "\\\\");

            String strSQL = String.Format("SELECT device_id FROM record_info WHERE output_dir = '{0}'", EscapeSqlValue(strPath));

            DataTable dt = DA.GetInfoData(strSQL).Tables[0];

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow row = dt.Rows[i];

                idList.Add(Convert.ToInt32(row[0]));
            }

            return idList;
        }
        /// <summary>
        /// Sends a device event as JSON to every client in cms_client linked to that device,
        /// through AsynchronousClient on ISocketPort. Any exception is written to the debug log,
        /// and the rest of the clients are then skipped.
        /// </summary>
        public void PushEventToClient(int iDeviceID, DateTime dtEventTime, String strEventTypeName)
        {
            try
            {
                // Because of the LEFT JOIN, device_info may be DBNull, which gives an empty device
                // name. With several privilege rows, only the first is used.
                String strSQL = "SELECT SourceIp, SourcePort, SourceCh, device_info FROM avmediaserver LEFT JOIN privilege_device ON avmediaserver.DeviceId = privilege_device.device_id WHERE DeviceId = " + iDeviceID;
                DataRow deviceRow = DA.GetInfoData(strSQL).Tables[0].Rows[0];

                String strIP = deviceRow["SourceIp"].ToString();
                int intPort = Convert.ToInt32(deviceRow["SourcePort"]);
                int intCh = Int32.Parse(deviceRow["SourceCh"].ToString().Substring(3));
                String strDeviceName = deviceRow["device_info"].ToString();
                int intEventType = 0;

                // "PIR" is checked before "MOTION", so a name containing both maps to 1. Names
                // with neither map to 0. The original name is still sent along.
                if (strEventTypeName.Contains("PIR"))
                    intEventType = 1;
                else if (strEventTypeName.Contains("MOTION"))
                    intEventType = 4;

                strSQL = "SELECT * FROM cms_client WHERE device_id = " + iDeviceID;
                DataTable clientTable = DA.GetInfoData(strSQL).Tables[0];

                foreach (DataRow clientRow in clientTable.Rows)
                {
                    if (Convert.ToInt32(clientRow["device_id"]) == iDeviceID)
                    {
                        EventData eventData = new EventData(iDeviceID, strIP, intPort, intCh, strDeviceName, 2, intEventType, strEventTypeName, dtEventTime);
                        Request pushRequest = new Request("pushevent", "admin", "admin", eventData);
                        String message = JsonConvert.SerializeObject(pushRequest);

                        // One message is built and sent for each client row. The SQL already
                        // limits the rows to this device, so the device_id check passes for every
                        // row.
                        AsynchronousClient.StartClient(clientRow["client_ip"].ToString(), ISocketPort, message);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("[EXCEPTION in PushEventToClient]:");
                Debug.WriteLine(ex.Message);
                Debug.WriteLine(ex.Source);
                Debug.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Brings DeviceRecStatus in line with record_info for devices found in ListDevice. Both
        /// stream ids at 0 clear the status, and a device with streams and an empty status gets
        /// "Stop". Any other status, such as one set while recording, is kept.
        /// </summary>
        public void UpdateRecStatus()
        {
            String strSQL = "SELECT device_id, stream_id, scaled_stream_id FROM record_info";
            DataTable dt = DA.GetInfoData(strSQL).Tables[0];

            foreach (DataRow row in dt.Rows)
            {
                // Devices are matched by the string form of device_id. Rows with no matching
                // device are skipped.
                Device device = ListDevice.Find(new Predicate<Device>(dev => dev.DeviceId == row["device_id"].ToString()));

                if (device != null)
                {
                    int streamId = Convert.ToInt32(row["stream_id"]);
                    int scaledStreamId = Convert.ToInt32(row["scaled_stream_id"]);

                    if (streamId == 0 && scaledStreamId == 0)
                        device.DeviceRecStatus = "";
                    else if (device.DeviceRecStatus == "")
                        device.DeviceRecStatus = "Stop";
                }
            }
        }

        /// <summary>
        /// Downloads a device config file to exactly strPath and returns "true". A WebException
        /// returns its message instead, so callers must compare the result with "true". Exceptions
        /// that are not WebExceptions, such as file errors, go up to the caller.
        /// </summary>
        public String BackupConfigCGI(String strIp, String strPort, String strUserId, String strUserPw, String strCGICategory, String strCGIAction, String strCGIArgs, String strPath)
        {
            try
            {
                ASCIIEncoding encoding = new ASCIIEncoding();
                
                String strCGICommand = "";

                // With an empty action the query string after '?' is empty, and strCGIArgs is
                // ignored.
                if (strCGIAction != "")
                    strCGICommand = String.Format("action={0}&{1}", strCGIAction, strCGIArgs);
                else
                    strCGICommand = "";

                //HTTP Basic Authentication
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(string.Format("http://{0}:{1}@{2}:{3}/{4}?{5}", strUserId, strUserPw, strIp, strPort, strCGICategory, strCGICommand));
                // Config downloads get a 14-second timeout, longer than the 2 to 5 seconds used by
                // the other requests here. The HTTP/1.1, user agent and Accept values make the
                // request look like one from a web browser.
                request.Timeout = 14000;
                request.Method = "GET";
                request.Credentials = new NetworkCredential(strUserId, strUserPw);
                request.ProtocolVersion = HttpVersion.Version11;
                request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; Trident/7.0; ASJB; ASJB; MAAU; rv:11.0) like Gecko";
                request.Accept = "text/html, application/xhtml+xml, */*";
                
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                using (Stream output = File.Create(strPath))
                {
                    CopyStream(response.GetResponseStream(), output);
                }

                return "true";
            }
            catch (WebException ex)
            {
                Debug.WriteLine("EXCEPTION IN BackupConfigCGI: " + ex.Message);
                // A reply that breaks the HTTP protocol is tried again through
                // BackupConfigCGIWithSocket with the same arguments, and its result is returned as
                // it is.
                if (ex.Status == WebExceptionStatus.ServerProtocolViolation)
                {
                    return BackupConfigCGIWithSocket(strIp, strPort, strUserId, strUserPw, strCGICategory, strCGIAction, strCGIArgs, strPath);
                }
                else
                    return ex.Message;
            }
        }
    }
}
