/*
 * Adds every channel of a networked recorder one by one through Controller, then saves the
 * collected channels to the database in one XML batch. It also starts and stops recording on a
 * remote record server through CGI requests sent from background workers. The workers report
 * progress to the sub-message and show a summary when they finish. ListenRecordStatus reads a
 * long-lived HTTP push stream and splits it into PushMessage blocks. From each block it updates
 * device record status, a running count of recording channels, HDD usage buttons and client
 * events. The ListCurrentlyAddedNvrAddr and ListCurrentlyAddedNvrInfo lists must stay
 * index-aligned, SetRecord fills the counters and lists that the completion handler reads, and
 * StrCurrentHDD is shared by the push listener and rdoHDD_Click.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using Microsoft.WindowsAPICodePack.Taskbar;
using System.Net;
using AxVideoDecoderLib;
using System.Diagnostics;
using System.Timers;
using VMS.CustomMessageBox.WPFControls;
using System.Configuration;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace VMS
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        #region Push Method

        /// <summary>
        /// Adds one channel, then calls itself with channel + 1 until maxChannels is passed, so the
        /// recursion depth equals the number of channels. Each call uses the address, MAC, OEM name
        /// and live format that Controller returned, not the caller's. Example: channel 1 and
        /// maxChannels 4 add channels 1 to 4; the call for channel 4 moves on to 5, fails the check
        /// and builds and saves the batch.
        /// </summary>
        private void AddDdnsNVRChannel(string deviceName, string deviceIp, string devicePort, int channel, string modelId, int maxChannels, string username, string password, int isMulticast, int maxDevices, bool isNotDdns, string deviceMac, string oemName, string liveFormat, int isPush)
        {
            string strCmsPort = "Unknown";
            // Every tag read below must be present in the returned document:
            // GetElementsByTagName(...)[0] yields null for a missing tag, and InnerText on it
            // throws NullReferenceException.
            XmlDocument xmlDoc = Controller.AddDdnsNvrChannel(modelId, deviceName, deviceIp, devicePort, channel, 1, 0, username, password, "", liveFormat, false, isMulticast, MAX_DEVICES, IsResetFramerate, IsResetBitrate, false, IsLocal, !isNotDdns, deviceMac, oemName, 1, strCmsPort);

            var retDeviceIp = xmlDoc.GetElementsByTagName("deviceIp")[0].InnerText;
            var retDevicePort = xmlDoc.GetElementsByTagName("devicePort")[0].InnerText;
            int retChannel = int.Parse(xmlDoc.GetElementsByTagName("channel")[0].InnerText);
            var retDeviceMac = xmlDoc.GetElementsByTagName("deviceMac")[0].InnerText;
            var retOemName = xmlDoc.GetElementsByTagName("oemName")[0].InnerText;
            var retStrLiveFormat = xmlDoc.GetElementsByTagName("strLiveFormat")[0].InnerText;

            // Finds this recorder's entry in the address list by the exact "ip:port" text. If no
            // entry matches, foundAt stays 0 and the first entry is used.
            int foundAt = 0;
            for (int a = 0; a < ListCurrentlyAddedNvrAddr.Count; a++)
            {
                if (ListCurrentlyAddedNvrAddr[a] == retDeviceIp + ":" + retDevicePort)
                {
                    foundAt = a;
                    break;
                }
            }

            // The flag is lowercased before comparing, so "True" and "TRUE" also count as
            // exceeded. On this path the recursion stops, so no further channels are tried.
            if (xmlDoc.GetElementsByTagName("maxDevicesExceeded")[0].InnerText.ToLower() == "true")
            {
                // The message text is fixed here, while AddNewDevicesToDatabase uses the localized
                // table.
                MessageBox.Show(retDeviceIp + ":" + retDevicePort + " not added, maximum devices reached.", "Message", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                // The plain address list is keyed with the IP lowercased, but the NVR list uses
                // the IP as returned. For IP "Cam.Local" and port 80 the keys are "cam.local:80"
                // and "Cam.Local:80".
                ListCurrentlyAddedAddr.Remove(retDeviceIp.ToLower() + ":" + retDevicePort);
                ListCurrentlyAddedName.Remove(deviceName);
                // Removes the recorder from both NVR lists at the same index to keep them aligned.
                // Channels already collected for it are dropped with the entry and never reach the
                // database.
                ListCurrentlyAddedNvrAddr.RemoveAt(foundAt);
                ListCurrentlyAddedNvrInfo.RemoveAt(foundAt);
                IAddDeviceCount--;
            }
            else
            {

                // Appends this channel to the recorder's collected list. The fixed "1" fills the
                // slot that is later written out as <channels>.
                ListCurrentlyAddedNvrInfo[foundAt].Add(new NVR(
                    xmlDoc.GetElementsByTagName("deviceName")[0].InnerText,
                    retDeviceIp,
                    retDevicePort,
                    xmlDoc.GetElementsByTagName("directPort")[0].InnerText,
                    retChannel,
                    xmlDoc.GetElementsByTagName("deviceMac")[0].InnerText,
                    xmlDoc.GetElementsByTagName("modelId")[0].InnerText,
                    xmlDoc.GetElementsByTagName("directModelId")[0].InnerText,
                    xmlDoc.GetElementsByTagName("username")[0].InnerText,
                    xmlDoc.GetElementsByTagName("password")[0].InnerText,
                    xmlDoc.GetElementsByTagName("isNVR")[0].InnerText,
                    xmlDoc.GetElementsByTagName("isDVR")[0].InnerText,
                    xmlDoc.GetElementsByTagName("streamingPort")[0].InnerText,
                    xmlDoc.GetElementsByTagName("streamType")[0].InnerText,
                    xmlDoc.GetElementsByTagName("strMpeg4Resolution")[0].InnerText,
                    xmlDoc.GetElementsByTagName("strMpeg4eventResolution")[0].InnerText,
                    xmlDoc.GetElementsByTagName("strNeedMotion")[0].InnerText,
                    xmlDoc.GetElementsByTagName("strNeedAlarm")[0].InnerText,
                    xmlDoc.GetElementsByTagName("strTriggerInfoPath")[0].InnerText,
                    xmlDoc.GetElementsByTagName("strNormalLivePath")[0].InnerText,
                    xmlDoc.GetElementsByTagName("strLiveFormat")[0].InnerText,
                    xmlDoc.GetElementsByTagName("strPreAlarmPath")[0].InnerText,
                    xmlDoc.GetElementsByTagName("alarmIn")[0].InnerText,
                    xmlDoc.GetElementsByTagName("alarmOut")[0].InnerText,
                    xmlDoc.GetElementsByTagName("multicastRecordIp")[0].InnerText,
                    xmlDoc.GetElementsByTagName("multicastRecordPort")[0].InnerText,
                    xmlDoc.GetElementsByTagName("multicastPcIp")[0].InnerText,
                    xmlDoc.GetElementsByTagName("multicastPcPort")[0].InnerText,
                    xmlDoc.GetElementsByTagName("multicastMobileIp")[0].InnerText,
                    xmlDoc.GetElementsByTagName("multicastMobilePort")[0].InnerText,
                    xmlDoc.GetElementsByTagName("oemName")[0].InnerText,
                    int.Parse(xmlDoc.GetElementsByTagName("isMulticast")[0].InnerText),
                    xmlDoc.GetElementsByTagName("clientIp")[0].InnerText,
                    xmlDoc.GetElementsByTagName("clientPort")[0].InnerText,
                    "1",
                    xmlDoc.GetElementsByTagName("ezDeviceId")[0].InnerText,
                    xmlDoc.GetElementsByTagName("vloss")[0].InnerText,
                    xmlDoc.GetElementsByTagName("push")[0].InnerText)
                );

                channel++;
                // Channels are numbered from the starting value up to maxChannels inclusive.
                if (channel <= maxChannels)
                {
                    AddDdnsNVRChannel(deviceName, retDeviceIp, retDevicePort, channel, modelId, maxChannels, username, password, isMulticast, MAX_DEVICES, isNotDdns, retDeviceMac, retOemName, retStrLiveFormat, isPush);
                }
                else
                {
                    // Runs only after the last channel. It serializes every collected channel for
                    // this recorder as one <device> element in the order they were added, wrapped
                    // in <nvr>.
                    string xmlData = "<nvr>";

                    // Looks up the recorder again by the same "ip:port" key. If no entry matches,
                    // nothing is built or sent.
                    for (int a = 0; a < ListCurrentlyAddedNvrAddr.Count; a++)
                    {
                        if (ListCurrentlyAddedNvrAddr[a] == retDeviceIp + ":" + retDevicePort)
                        {
                            for (int b = 0; b < ListCurrentlyAddedNvrInfo[a].Count; b++)
                            {
                                // Only deviceName, username and password go through EscapeXmlText;
                                // every other value is concatenated exactly as stored.
                                xmlData += "<device>"
                                + "<deviceName>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[a][b].DeviceName) + "</deviceName>"
                                + "<deviceIp>" + ListCurrentlyAddedNvrInfo[a][b].DeviceIp + "</deviceIp>"
                                + "<devicePort>" + ListCurrentlyAddedNvrInfo[a][b].DevicePort + "</devicePort>"
                                + "<directPort>" + ListCurrentlyAddedNvrInfo[a][b].DirectPort + "</directPort>"
                                + "<channel>" + ListCurrentlyAddedNvrInfo[a][b].Channel + "</channel>"
                                + "<deviceMac>" + ListCurrentlyAddedNvrInfo[a][b].DeviceMac + "</deviceMac>"
                                + "<modelId>" + ListCurrentlyAddedNvrInfo[a][b].ModelId + "</modelId>"
                                + "<directModelId>" + ListCurrentlyAddedNvrInfo[a][b].DirectModelId + "</directModelId>"
                                + "<username>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[a][b].Username) + "</username>"
                                + "<password>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[a][b].Password) + "</password>"
                                + "<isNVR>" + ListCurrentlyAddedNvrInfo[a][b].IsNVR + "</isNVR>"
                                + "<isDVR>" + ListCurrentlyAddedNvrInfo[a][b].IsDVR + "</isDVR>"
                                + "<streamingPort>" + ListCurrentlyAddedNvrInfo[a][b].StreamingPort + "</streamingPort>"
                                + "<streamType>" + ListCurrentlyAddedNvrInfo[a][b].StreamType + "</streamType>"
                                + "<strMpeg4Resolution>" + ListCurrentlyAddedNvrInfo[a][b].StrMpeg4Resolution + "</strMpeg4Resolution>"
                                + "<strMpeg4eventResolution>" + ListCurrentlyAddedNvrInfo[a][b].StrMpeg4eventResolution + "</strMpeg4eventResolution>"
                                + "<strNeedMotion>" + ListCurrentlyAddedNvrInfo[a][b].StrNeedMotion + "</strNeedMotion>"
                                + "<strNeedAlarm>" + ListCurrentlyAddedNvrInfo[a][b].StrNeedAlarm + "</strNeedAlarm>"
                                + "<strTriggerInfoPath>" + ListCurrentlyAddedNvrInfo[a][b].StrTriggerInfoPath + "</strTriggerInfoPath>"
                                + "<strNormalLivePath>" + ListCurrentlyAddedNvrInfo[a][b].StrNormalLivePath + "</strNormalLivePath>"
                                + "<strLiveFormat>" + ListCurrentlyAddedNvrInfo[a][b].StrLiveFormat + "</strLiveFormat>"
                                + "<strPreAlarmPath>" + ListCurrentlyAddedNvrInfo[a][b].StrPreAlarmPath + "</strPreAlarmPath>"
                                + "<alarmIn>" + ListCurrentlyAddedNvrInfo[a][b].AlarmIn + "</alarmIn>"
                                + "<alarmOut>" + ListCurrentlyAddedNvrInfo[a][b].AlarmOut + "</alarmOut>"
                                + "<multicastRecordIp>" + ListCurrentlyAddedNvrInfo[a][b].MulticastRecordIp + "</multicastRecordIp>"
                                + "<multicastRecordPort>" + ListCurrentlyAddedNvrInfo[a][b].MulticastRecordPort + "</multicastRecordPort>"
                                + "<multicastPcIp>" + ListCurrentlyAddedNvrInfo[a][b].MulticastPcIp + "</multicastPcIp>"
                                + "<multicastPcPort>" + ListCurrentlyAddedNvrInfo[a][b].MulticastPcPort + "</multicastPcPort>"
                                + "<multicastMobileIp>" + ListCurrentlyAddedNvrInfo[a][b].MulticastMobileIp + "</multicastMobileIp>"
                                + "<multicastMobilePort>" + ListCurrentlyAddedNvrInfo[a][b].MulticastMobilePort + "</multicastMobilePort>"
                                + "<oemName>" + ListCurrentlyAddedNvrInfo[a][b].OemName + "</oemName>"
                                + "<isMulticast>" + ListCurrentlyAddedNvrInfo[a][b].IsMulticast + "</isMulticast>"
                                + "<clientIp>" + ListCurrentlyAddedNvrInfo[a][b].ClientIp + "</clientIp>"
                                + "<clientPort>" + ListCurrentlyAddedNvrInfo[a][b].ClientPort + "</clientPort>"
                                + "<channels>" + ListCurrentlyAddedNvrInfo[a][b].Channels + "</channels>"
                                + "<ezDeviceId>" + ListCurrentlyAddedNvrInfo[a][b].EZDeviceId + "</ezDeviceId>"
                                + "<vloss>" + ListCurrentlyAddedNvrInfo[a][b].VLOSS + "</vloss>"
                                + "<push>" + ListCurrentlyAddedNvrInfo[a][b].IsPush + "</push>"
                                + "</device>";
                            }
                            // The closing tag and the save happen inside the matched branch, so
                            // only the first matching recorder's batch is closed and sent.
                            xmlData += "</nvr>";

                            // hasParent is always true for a recorder's channels, and isDdns is
                            // the inverse of isNotDdns.
                            AddNewDevicesToDatabase(xmlData, MAX_DEVICES, true, !isNotDdns);

                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ends an add that got past the device limit. The limit path decrements IAddDeviceCount at
        /// its own point, so each recorder that reaches either exit decrements the counter once.
        /// </summary>
        private void AddNewDevicesToDatabase(string newNvrXml, int maxDevices, bool hasParent, bool isDdns)
        {
            IAddDeviceCount--;
            XmlDocument xmlDoc = Controller.AddNewDevicesToDatabase(newNvrXml, MAX_DEVICES, hasParent, IsLocal, isDdns, "0", "");
            // A newDeviceId of "-2" means the batch was not added. The address shown comes from
            // the reply, not from the XML that was sent.
            if (xmlDoc.GetElementsByTagName("newDeviceId")[0].InnerText == "-2")
            {
                string strAddIp = xmlDoc.GetElementsByTagName("deviceIp")[0].InnerText;
                string strAddPort = xmlDoc.GetElementsByTagName("devicePort")[0].InnerText;
                MessageBox.Show(strAddIp + ":" + strAddPort + " " + HtLang["MW:msgNotAdded"].ToString(), "Message", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        #endregion

        #region Recording Method

        /// <summary>
        /// Restores recording after startup from the "reclist" file in the application directory.
        /// The file holds device IDs separated by commas, and the matching devices are selected in
        /// the grid. If at least one matches, the busy panel is shown and WorkerStartRecord runs
        /// with isRestart set to true. An empty file or a missing file does nothing.
        /// </summary>
        private void RestartRecord()
        {
            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "reclist"))
            {
                string reclist = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "reclist");
                if (reclist != "")
                {
                    SetSplashText("Starting previous recordings...");
                    // IDs are compared as exact text, so "12,15" selects devices 12 and 15, but
                    // "12, 15" yields " 15", which matches no device.
                    string[] devids = reclist.Split(',');
                    foreach (string x in devids)
                    {
                        foreach (Device y in Controller.ListDevice)
                        {
                            if (y.DeviceId == x)
                                dgDeviceTable.SelectedItems.Add(y);
                        }
                    }
                    // The grid selection becomes the device set that SetRecord walks on the worker
                    // thread.
                    ListSelectedDevices = dgDeviceTable.SelectedItems;

                    if (ListSelectedDevices.Count > 0)
                    {
                        // The record button stays disabled until
                        // WorkerStartRecord_RunWorkerCompleted turns it back on.
                        btnRecord.IsEnabled = false;
                        StrMainMessage = HtLang["MW:msgStartingRec"].ToString();
                        StrSubMessage = "";
                        ChangeMainMessageCommand.Execute(null);
                        ChangeSubMessageCommand.Execute(null);

                        ShowPanelCommand.Execute(null);
                        acVMS.IsAdornerVisible = true;

                        // Taskbar progress is set only while the window is shown in the taskbar
                        // and is not minimized.
                        if (ShowInTaskbar && (WindowState == WindowState.Maximized || WindowState == WindowState.Normal))
                        {
                            Taskbar.SetProgressState(TaskbarProgressBarState.Indeterminate);
                        }

                        // The true value reaches SetRecord as isRestart through e.Argument.
                        WorkerStartRecord.RunWorkerAsync(true);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. IRecOk counts devices that were sent a start request, IRecNo
        /// counts devices without record permission, and IRecRe counts devices with an empty record
        /// status. DictStartedRec collects the parent recorders of started channels so their user
        /// load can be checked once each.
        /// </summary>
        private void SetRecord(bool isRestart)
        {
            // init counter
            IRecOk = 0;
            IRecNo = 0;
            IRecRe = 0;

            // clear previous record data for counter handle
            DictStartedRec.Clear();
            ListExceededRec.Clear();

            // A Key=0 start request goes out before any per-device key. On a restart the same
            // request is sent a second time.
            Controller.RecordCGI(Controller.StrRemoteRecordIp, Controller.StrRemoteRecordPort, "StartRecord.cgi?Key=0");
            if (isRestart)
                Controller.RecordCGI(Controller.StrRemoteRecordIp, Controller.StrRemoteRecordPort, "StartRecord.cgi?Key=0");

            foreach (Device d in ListSelectedDevices)
            {
                // Only channels (ID differs from parent ID) and standalone DVRs (ID equals parent
                // ID with IsDVR "1") can record. A non-DVR parent entry falls to the else branch.
                if (d.DeviceId != d.DeviceParentId || (d.DeviceId == d.DeviceParentId && d.IsDVR == "1"))
                {
                    // A device with no record status gets no request and counts toward the "open
                    // Record Setting" message.
                    if (d.DeviceRecStatus == "")
                    {
                        IRecRe++;
                    }
                    else if (d.IsRecordPerm == "1")
                    {
                        // Sends the start request for this device ID and reports its name as
                        // progress, which WorkerStartRecord_ProgressChanged shows as the
                        // sub-message.
                        Controller.RecordCGI(Controller.StrRemoteRecordIp, Controller.StrRemoteRecordPort, "StartRecord.cgi?Key=" + d.DeviceId);
                        WorkerStartRecord.ReportProgress(0, HtLang["MW:msgStartingRecOn"].ToString() + " " + d.DeviceName);

                        IRecOk++;
                        // Stores the parent device under its ID, so several channels of one
                        // recorder make a single entry. Channels 21 and 22 with parent 20 leave
                        // one key, "20".
                        if (d.IsNVR == "1" || d.IsDVR == "1")
                        {
                            foreach (Device m in Controller.ListDevice)
                            {
                                if (m.DeviceId == d.DeviceParentId)
                                {
                                    DictStartedRec[d.DeviceParentId] = m;
                                    break;
                                }
                            }
                        }
                    }
                    else
                        IRecNo++;
                }
                else
                {
                    if (ListSelectedDevices.Count == 1)
                    {
                        // The warning appears only when this is the only selected device; in a
                        // larger selection such entries are skipped silently.
                        MessageBox.Show(HtLang["MW:msgNoRecord"].ToString() + " (" + d.DeviceName + ")", "Message", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }

            // check the online users of each started device
            foreach (KeyValuePair<string, Device> node in DictStartedRec)
            {
                Device d = node.Value;

                int userCount = 0;
                // Asks each started recorder for its user info, with 2000 as the last argument,
                // and splits the reply into lines. A first line of "false" marks a failed query,
                // and the recorder is skipped.
                string[] setting = Controller.GetResultFromConfigCGI(d.DeviceIp, d.DevicePort, d.DeviceUsername, d.DevicePassword, "cgi-bin/guest/UserInfo.cgi", "get", "", 2000).Split(new char[] { '\n' });

                if (setting[0] != "false")
                {
                    userCount = 0;
                    for (int x = 0; x < setting.Length; x++)
                    {
                        // Takes the first "Online-Number=N" line. "Online-Number=5" splits into
                        // "Online-Number" and "5", giving 5.
                        if (setting[x].Split('=')[0] == "Online-Number")
                        {
                            userCount = int.Parse(setting[x].Split('=')[1]);
                            break;
                        }
                    }
                    // A recorder is flagged when its online users reach its channel count plus 2.
                    // With 4 channels, 6 users are flagged and 5 are not.
                    if (userCount >= (int.Parse(d.DeviceTotalChannels) + 2))
                    {
                        ListExceededRec.Add(d.DeviceName);
                    }
                }
            }

            // enable diff time record data.
            Controller.RecordCGI(Controller.StrRemoteRecordIp, Controller.StrRemoteRecordPort, "EnableSaveEvent.cgi?SaveToDB=True");
        }

        /// <summary>
        /// e.Argument must be a bool because the unboxing cast throws otherwise. RestartRecord
        /// passes true.
        /// </summary>
        private void WorkerStartRecord_DoWork(object sender, DoWorkEventArgs e)
        {
            SetRecord((bool)e.Argument);
        }

        /// <summary>
        /// Shows the device text that SetRecord passed to ReportProgress as the sub-message.
        /// </summary>
        private void WorkerStartRecord_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            StrSubMessage = e.UserState.ToString();
            ChangeSubMessageCommand.Execute(null);
        }

        /// <summary>
        /// Summarizes the run from the counters SetRecord left. If anything started, it warns about
        /// devices without permission or status, records the start time and lists overloaded
        /// recorders. Otherwise it shows one message, and a missing status outranks a missing
        /// permission. Example: IRecOk 0, IRecRe 1 and IRecNo 2 show only the "cannot start
        /// recording" message.
        /// </summary>
        private void WorkerStartRecord_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (IRecOk != 0)
            {
                if (IRecNo != 0)
                {
                    WPFMessageBox.Show("Message", HtLang["MW:msgNoRecPerm"].ToString(), WPFMessageBoxButtons.OK);
                }

                if (IRecRe != 0)
                {
                    WPFMessageBox.Show("Message", "Some devices cannot start recording.", "Please open Record Setting to setup.", WPFMessageBoxButtons.OK);
                }

                // The recording start time is updated only when at least one device was sent a
                // start request.
                DTRecordStarted = DateTime.Now;

                if (ListExceededRec.Count > 0)
                {
                    string list = "";
                    for (int x = 0; x < ListExceededRec.Count; x++)
                    {
                        // Each overloaded recorder name goes on its own indented bullet line.
                        list += "    • " + ListExceededRec[x] + "\n";
                    }
                    MessageBox.Show(HtLang["MW:msgTooManyUsers"].ToString() + ":\n" + list, "Message", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            else
            {
                if (IRecRe > 0)
                    WPFMessageBox.Show("Message", "The selected device(s) cannot start recording.", "Please open Record Setting to setup.", WPFMessageBoxButtons.OK);
                else if (IRecNo > 0)
                    WPFMessageBox.Show("Message", HtLang["MW:msgNoRecPerms"].ToString(), WPFMessageBoxButtons.OK);
            }

            // Restores the controls that RestartRecord disabled or showed, whatever the outcome.
            btnRecord.IsEnabled = true;
            HidePanelCommand.Execute(null);
            foreach (Device d in Controller.ListDevice)
            {
                if (d.DeviceRecStatus != "" && d.DeviceRecStatus != "Stop")
                {
                    break;
                }
            }

            acVMS.IsAdornerVisible = false;
            // The taskbar progress is cleared even when RestartRecord never set it.
            Taskbar.SetProgressState(TaskbarProgressBarState.NoProgress);
        }

        private void WorkerStopRecord_DoWork(object sender, DoWorkEventArgs e)
        {
            // Stop requests are sent off the UI thread, and progress text goes through
            // WorkerStopRecord.
            DeleteRecord();
        }

        private void WorkerStopRecord_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            StrSubMessage = e.UserState.ToString();
            ChangeSubMessageCommand.Execute(null);
        }

        private void WorkerStopRecord_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Re-enables the stop button and hides the busy panel and the acAdd adorner.
            btnStopRecord.IsEnabled = true;
            HidePanelCommand.Execute(null);
            foreach (Device d in Controller.ListDevice)
            {
                if (d.DeviceRecStatus != "" && d.DeviceRecStatus != "Stop")
                {
                    break;
                }
            }

            acAdd.IsAdornerVisible = false;
            Taskbar.SetProgressState(TaskbarProgressBarState.NoProgress);
        }

        // method to stop recording, invoke in worker
        private void DeleteRecord()
        {
            foreach (Device d in ListSelectedDevices)
            {
                if (d.DeviceRecStatus != "" && d.DeviceRecStatus != "Stop")
                {
                    if (d.DeviceId != d.DeviceParentId || (d.DeviceId == d.DeviceParentId && d.IsDVR == "1"))
                    {
                        WorkerStopRecord.ReportProgress(0, HtLang["MW:msgStoppingRecOn"].ToString() + d.DeviceName + "...");
                        Controller.RecordCGI(Controller.StrRemoteRecordIp, Controller.StrRemoteRecordPort, "StopRecord.cgi?Key=" + d.DeviceId);
                    }
                }
            }
        }

        // thread to listen and get record status
        private void ListenRecordStatus()
        {
            SetSplashText("Waiting for CMS Record...");
            IRecordingChannels = 0;

            using (WebClient wClient = new WebClient())
            {
                try
                {
                    // IWaitRecordStatus is reset on every call, so after this method it is 1 if
                    // opening the stream failed and 0 otherwise.
                    IWaitRecordStatus = 0;
                    using (StreamReader sr = new StreamReader(wClient.OpenRead("http://" + Controller.StrRemoteRecordIp + ":" + Controller.StrRemoteRecordPort + "/push.cgi")))
                    {
                        // Read Http Push content
                        string strLine;
                        string strTemp = "";
                        string strHDDName = "";
                        string strHDDTotal = "";
                        string strHDDFree = "";

                        XmlDocument xmlDoc = new XmlDocument();
                        // With no resolver, external DTDs and entities are not fetched while each
                        // pushed block is parsed.
                        xmlDoc.XmlResolver = null;
                        Dictionary<string, string> dictStatus = new Dictionary<string, string>();

                        try
                        {
                            SetSplashText("Waiting for CMS Record...");

                            // read http push
                            Debug.WriteLine("Start Working Stage");
                            Debug.WriteLine($"Entering Working Stage Status -> {WorkerStatus.CancellationPending}");
                            // This ReadLine consumes one line from the stream, so the loop below
                            // never sees that line.
                            Debug.WriteLine($"Entering Working Stage Status -> {sr.ReadLine()}");

                            // Cancellation is checked only between lines, so a ReadLine that is
                            // waiting delays the exit until the next line arrives or the stream
                            // closes.
                            while (!WorkerStatus.CancellationPending && (strLine = sr.ReadLine()) != null)
                            {
                                Debug.WriteLine("Entering Working Stage");
                                // for trigger restart record when something happen in server.
                                IsRestartRecord = true;

                                // store any line that start with "<",  for convert to XML
                                if (strLine.Trim().StartsWith("<"))
                                {
                                    // Only lines that start with "<" after trimming are collected;
                                    // any other line is dropped before parsing.
                                    strTemp += strLine + "\n";
                                }

                                // read http push message and count recording and record each camera
                                // read what need, hdd info, and events.
                                if (strLine.Trim() == "</PushMessage>")
                                {
                                    // Parses the whole collected block. A malformed block throws
                                    // to the inner catch, which ends the read loop and closes the
                                    // stream.
                                    xmlDoc.LoadXml(strTemp);
                                    XmlNodeList listRecordStatuss = xmlDoc.GetElementsByTagName("RecordStatuss");
                                    XmlNodeList listHdds = xmlDoc.GetElementsByTagName("HDDInfos");
                                    XmlNodeList listEvents = xmlDoc.GetElementsByTagName("Events");

                                    // record Status
                                    if (listRecordStatuss.Count > 0)
                                    {
                                        if (listRecordStatuss[0].HasChildNodes)
                                        {
                                            for (int a = 0; a < listRecordStatuss[0].ChildNodes.Count; a++)
                                            {
                                                XmlNode x = listRecordStatuss[0].ChildNodes[a];
                                                // Keys each child of the first RecordStatuss element
                                                // by its ID and takes the Status attribute of its
                                                // first grandchild. The status also goes into
                                                // Controller.DictRecStats, which keeps it across
                                                // messages.
                                                dictStatus[x.Attributes["ID"].Value] = x.FirstChild.FirstChild.Attributes["Status"].Value;
                                                Controller.DictRecStats[x.Attributes["ID"].Value] = x.FirstChild.FirstChild.Attributes["Status"].Value;
                                            }
                                        }
                                    }

                                    // hardware information
                                    if (listHdds.Count > 0)
                                    {
                                        if (listHdds[0].HasChildNodes)
                                        {
                                            XmlNode y = listHdds[0].FirstChild;
                                            strHDDName = y.Attributes["Name"].Value;
                                            strHDDTotal = y.Attributes["Total"].Value;
                                            strHDDFree = y.Attributes["Free"].Value;
                                        }
                                    }

                                    // event information, pushed to the clients
                                    if (listEvents.Count > 0)
                                    {
                                        if (listEvents[0].HasChildNodes)
                                        {
                                            for (int a = 0; a < listEvents[0].ChildNodes.Count; a++)
                                            {
                                                XmlNode z = listEvents[0].ChildNodes[a];

                                                // Event IDs are parsed as int and times with
                                                // DateTime.Parse under the current culture. A value
                                                // that fails to parse ends the loop through the
                                                // inner catch.
                                                Controller.PushEventToClient(int.Parse(z.Attributes["ID"].Value), DateTime.Parse(z.Attributes["Time"].Value), z.Attributes["Name"].Value);
                                            }
                                        }
                                    }

                                    // looping to process each device detail
                                    foreach (KeyValuePair<string, string> node in dictStatus)
                                    {
                                        foreach (Device x in Controller.ListDevice)
                                        {
                                            // IRecordingChannels changes only on transitions.
                                            // Going from "" or "Stop" to any other status adds 1,
                                            // going from any other status to "Stop" subtracts 1,
                                            // and any other change leaves it as it is. Example: ""
                                            // → "Recording" adds 1, "Recording" → "Stop" subtracts
                                            // 1.
                                            if (x.DeviceId == node.Key)
                                            {
                                                // calculate how many recordings running, can be more exact if UI side check x.DeviceRecStatus === "", but
                                                // if so, when change record time record will stop
                                                if (node.Value == "Stop")
                                                {
                                                    if (x.DeviceRecStatus != "" && x.DeviceRecStatus != "Stop")
                                                    {
                                                        IRecordingChannels--;
                                                    }
                                                }
                                                else
                                                {
                                                    if (x.DeviceRecStatus == "" || x.DeviceRecStatus == "Stop")
                                                    {
                                                        IRecordingChannels++;
                                                    }
                                                }
                                                x.DeviceRecStatus = node.Value;
                                            }
                                        }
                                    }

                                    // looping to set hdd harwdare information
                                    if (listHdds.Count > 0 && listHdds[0].HasChildNodes)
                                    {
                                        int count = 0;
                                        foreach (XmlNode node in listHdds[0].ChildNodes)
                                        {
                                            var diskLabel = node.Attributes["Name"].Value;
                                            // Converts bytes to GB by dividing by 1024 three times
                                            // and rounding with Math.Round, which rounds halves to
                                            // even. For example, 500107862016 bytes gives 465.76,
                                            // which becomes 466.
                                            double diskTotal = Math.Round((double.Parse(node.Attributes["Total"].Value)) / 1024 / 1024 / 1024);
                                            double diskFree = Math.Round((double.Parse(node.Attributes["Free"].Value)) / 1024 / 1024 / 1024);

                                            // display in button layout
                                            var diskText = $"({diskLabel}): {diskFree}/{diskTotal} GB";
                                            var diskInfo = $"HDD ({diskLabel}): {diskFree} / {diskTotal} GB";

                                            bool hddFullWarning = false;
                                            // Warns when less than 10% is free or fewer than 4 GB
                                            // remain. Example: 40 GB free of 466 is about 8.6%, so
                                            // the text turns red.
                                            if ((diskFree / diskTotal) < 0.1 || diskFree < 4)
                                                hddFullWarning = true;

                                            // update HDD info on UI
                                            this.Dispatcher.BeginInvoke(new Action(() => {
                                                // Each queued action keeps its own disk label and
                                                // texts, but all of them share count and increment
                                                // it on the UI thread. Because the actions run in
                                                // the order they were queued, the disks take radio
                                                // buttons 0, 1, 2 and so on, and the action that
                                                // hides unused buttons reads the final count.
                                                var colorBrush = hddFullWarning ? (Brush)BrushConvert.ConvertFrom("#FFDA2627") : (Brush)BrushConvert.ConvertFrom("#FF279FDB");
                                                // The text block follows the disk the user selected,
                                                // or the first disk reported when nothing is
                                                // selected yet.
                                                if (StrCurrentHDD == null || diskLabel == StrCurrentHDD)
                                                {
                                                    txtBlockHDD.Text = diskText;
                                                    txtBlockHDD.ToolTip = diskInfo;
                                                    txtBlockHDD.Foreground = colorBrush;
                                                    StrCurrentHDD = diskLabel;
                                                }

                                                btnHDD.Visibility = Visibility.Visible;
                                                RadioButton rdo;

                                                // Radio buttons are reused by position. New ones
                                                // join the "rdoHDD" group and use rdoHDD_Click, so
                                                // selecting one changes StrCurrentHDD.
                                                if (panelHDD.Children.Count > count)
                                                {
                                                    rdo = (RadioButton)panelHDD.Children[count];
                                                    rdo.Visibility = Visibility.Visible;
                                                    if (StrCurrentHDD == null || diskLabel == StrCurrentHDD) rdo.IsChecked = true;
                                                }
                                                else
                                                {
                                                    rdo = new RadioButton();
                                                    rdo.GroupName = "rdoHDD";
                                                    rdo.FontSize = 14;
                                                    rdo.Click += new RoutedEventHandler(rdoHDD_Click);
                                                    panelHDD.Children.Add(rdo);
                                                    if (StrCurrentHDD == null || diskLabel == StrCurrentHDD) rdo.IsChecked = true;
                                                }
                                                rdo.Tag = diskLabel;
                                                rdo.Content = diskText;
                                                rdo.ToolTip = diskInfo;
                                                rdo.Foreground = colorBrush;

                                                count++;
                                            }));
                                        }

                                        // hide the unused once when disk number minus
                                        this.Dispatcher.BeginInvoke(new Action(() => {
                                            // Collapses the buttons past the disks reported in
                                            // this message. If the selected disk's button is
                                            // collapsed, the selection and text block move to the
                                            // first button. Example: 3 disks before and 2 now
                                            // collapses index 2.
                                            for (int y = count; y < panelHDD.Children.Count; y++)
                                            {
                                                RadioButton rdo = (RadioButton)panelHDD.Children[y];
                                                rdo.Visibility = Visibility.Collapsed;
                                                if (rdo.Tag.ToString() == StrCurrentHDD)
                                                {
                                                    if (panelHDD.Children.Count > 0)
                                                    {
                                                        RadioButton rdoFirst = (RadioButton)panelHDD.Children[0];
                                                        rdoFirst.IsChecked = true;
                                                        StrCurrentHDD = rdoFirst.Tag.ToString();
                                                        txtBlockHDD.Text = rdoFirst.Content.ToString();
                                                        txtBlockHDD.ToolTip = rdoFirst.ToolTip.ToString();
                                                        txtBlockHDD.Foreground = rdoFirst.Foreground;
                                                    }
                                                }
                                            }
                                        }));
                                    }

                                    // reset all
                                    strTemp = "";
                                    // Clears the per-message state so the next PushMessage block
                                    // is parsed from scratch.
                                    dictStatus.Clear();
                                    strHDDName = "";
                                    strHDDTotal = "";
                                    strHDDFree = "";
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any error while reading or parsing ends this call. The stream is
                            // closed by the using block, and the error is only logged.
                            Debug.WriteLine("EXCEPTION IN inner ListenRecordStatus: " + ex.Message);
                            Debug.WriteLine(ex.Source);
                            Debug.WriteLine(ex.StackTrace);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("EXCEPTION IN outer ListenRecordStatus: " + ex.Message);
                    // Only failures to open the stream reach this catch, so this counter tracks
                    // connection failures.
                    IWaitRecordStatus++;
                    Debug.WriteLine("IWaitRecordStatus " + IWaitRecordStatus);
                }
            }
        }
        #endregion

        private void rdoHDD_Click(object sender, RoutedEventArgs e)
        {
            // Stores the chosen disk's label in StrCurrentHDD so later push updates keep showing
            // that disk, and copies the button's text, tooltip and color to the text block.
            RadioButton rdo = (RadioButton)sender;
            StrCurrentHDD = rdo.Tag.ToString();
            txtBlockHDD.Text = rdo.Content.ToString();
            txtBlockHDD.ToolTip = rdo.ToolTip.ToString();
            txtBlockHDD.Foreground = rdo.Foreground;
        }

        private void WorkerStatus_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs the push listener on WorkerStatus, whose CancellationPending flag is what stops
            // the read loop.
            ListenRecordStatus();
        }
    }
}
