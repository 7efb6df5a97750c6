/*
 * Adds devices to the device list through Controller and registers multi-channel recorders one
 * channel at a time. AddNewDeviceHelper asks Controller.AddNewDevice_helper about an address and
 * reads an XML reply whose status code picks the branch. It keeps the shared in-progress lists
 * (ListCurrentlyAddedAddr, ListCurrentlyAddedName) and IAddDeviceCount in step, undoing its own
 * entries on the failure statuses. For status 2 it opens a new sublist in
 * ListCurrentlyAddedNvrInfo, paired by index with ListCurrentlyAddedNvrAddr, which AddNVRChannel
 * then fills recursively, one channel per call. After the last channel the whole sublist becomes
 * an <nvr> XML string handed to AddNewDevicesToDatabase, while progress text goes through the
 * WorkerAdder and WorkerChannels background workers and failures are shown in message boxes.
 */
using System;
using System.Windows;
using System.ComponentModel;
using Microsoft.Win32;

using System.Windows.Forms;

using System.Xml;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Security.Cryptography;
 
using Microsoft.WindowsAPICodePack.Taskbar;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Net.Sockets;

using System.Management;
using System.Windows.Threading;
using DataAccessLibrary;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using AxVideoDecoderLib;
using System.Web;
using Newtonsoft.Json;

using QuickPlay;

namespace VMS
{
    
    using System.Timers;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        #region "initialize"

        /// <summary>
        /// Lets a background worker close the init progress popup; the popup belongs to the UI
        /// thread, so the change is marshalled to that thread's dispatcher instead of being set
        /// directly.
        /// </summary>
        private void CloseInitPopupFromWorker()
        {
            // BeginInvoke only queues the delegate at Normal priority and returns at once, so a
            // caller cannot assume the popup is already closed when this method returns.
            popupInitPB.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate()
            {
                popupInitPB.IsOpen = false;
            }));
        }

        /// <summary>
        /// Adds the device described by the manual-entry fields and, on success, reloads the device
        /// list; the outcome is left in IsSuccessAddDevice for the caller to read.
        /// </summary>
        private void AddDeviceManual()
        {
            // Cleared first so that a failed attempt, including one where the helper throws, never
            // leaves the result of an earlier success in place.
            IsSuccessAddDevice = false;
            // A custom device passes the user-chosen model and RTSP address; otherwise model "-1"
            // is passed and the RTSP argument keeps its default empty string.
            if (IsManualDeviceCustom)
            {
                // ezDeviceId "0" marks a device without an ez id, so the helper validates the IP,
                // and isManual true suppresses the WorkerAdder progress message.
                IsSuccessAddDevice = AddNewDeviceHelper(StrManualDeviceName, StrManualDeviceIp, StrManualDevicePort, StrManualDeviceUser, StrManualDevicePass, StrCustomModel, "not_a_mag_device", IsInit, IsResetFramerate, IsResetBitrate, IsLocal, true, "0", StrRTSP);
            }
            else
            {
                IsSuccessAddDevice = AddNewDeviceHelper(StrManualDeviceName, StrManualDeviceIp, StrManualDevicePort, StrManualDeviceUser, StrManualDevicePass, "-1", "not_a_mag_device", IsInit, IsResetFramerate, IsResetBitrate, IsLocal, true, "0");
            }

            if (IsSuccessAddDevice)
            {
                // Reloads the list with an empty first argument and the current user id so the
                // newly added device appears.
                Controller.LoadDeviceList("", StrCurrentUserId);

                // A parent id of "0" is treated as none; any other id gets its status refreshed
                // after the list reload.
                string strUnkParent = Controller.GetUnknownParentID();
                if (strUnkParent != "0") Controller.RefreshDeviceStatus(strUnkParent); 
            }
        }

        /* helper functions */
        private bool AddNewDeviceHelper(string deviceName, string deviceIp, string devicePort, string username, string password, string deviceModel, string deviceNameMAG, bool isInit, bool isResetFramerate, bool isResetBitrate, bool isLocal, bool isManual, string ezDeviceId, string strRTSP = "")
        {
            // Result of the helper: true for statuses 1, 2 and 3 in the controller's reply, false
            // for every other status. Besides returning it, the method stores the status, channel
            // count, name, ip and port of the reply in the INewDevice and StrNewDevice fields.
            bool blnAddDeviceHelperResult = false;
            // An address counts as valid unless it fails Controller.IsValidIpAddress while
            // ezDeviceId is "0"; any device with an ez id is treated as valid whatever its
            // address. An address that fails the check with ezDeviceId "0" gives false, which
            // later sends status 2 down the DDNS channel path.
            bool blnIsValidIp = true;

            if (!Controller.IsValidIpAddress(deviceIp) && ezDeviceId == "0")
                blnIsValidIp = false;

            // Only automatic adds of devices with ezDeviceId "0" report progress through
            // WorkerAdder; manual adds and ez devices stay silent here.
            if (!isManual && ezDeviceId == "0")
                WorkerAdder.ReportProgress(0, HtLang["MW:msgRequestAt"].ToString() + " " + deviceIp + ":" + devicePort + "...");

            // The address key is the lowercased IP, a colon and the port, e.g. "Cam.Local" and
            // "80" become "cam.local:80". Address, name and counter are recorded before the
            // controller call; the failure branches rebuild the key from the reply's deviceIp and
            // devicePort, so they remove this entry only when the reply echoes the same values.
            ListCurrentlyAddedAddr.Add(deviceIp.ToLower() + ":" + devicePort);
            ListCurrentlyAddedName.Add(deviceName);
            IAddDeviceCount++;

            // The reply is an XmlDocument whose status element picks the branch below; MAX_DEVICES
            // and the init and reset flags are passed through to the controller unchanged.
            XmlDocument xdoc = Controller.AddNewDevice_helper(deviceName, deviceIp, devicePort, username, password, isResetFramerate, isResetBitrate, MAX_DEVICES, isInit, deviceModel, isLocal, ezDeviceId, strRTSP);
            
#region get values from xml document
            // Every tag read here must be present: for a missing tag the XmlNodeList indexer
            // returns null and InnerText throws, and a non-numeric status makes int.Parse throw a
            // FormatException. The name, ip and port used from here on come from the reply, not
            // from the arguments.
            int status = int.Parse(xdoc.GetElementsByTagName("status")[0].InnerText);
            // Stays 1 unless status 2 or 3 supplies totalChannels; the final value ends up in
            // INewDeviceChannels.
            int channels = 1;
            string strDeviceName = xdoc.GetElementsByTagName("deviceName")[0].InnerText;
            string strDeviceIp = xdoc.GetElementsByTagName("deviceIp")[0].InnerText;
            string strDevicePort = xdoc.GetElementsByTagName("devicePort")[0].InnerText;
            string strDeviceModel = xdoc.GetElementsByTagName("deviceModel")[0].InnerText;
#endregion
            // Statuses -4 to 0, 4 and 5 are failures sharing one pattern: close the popup, set the
            // taskbar to error, show a localized message and undo the in-progress entries.
            // Statuses 1 and 3 succeed without channel work, 2 starts the NVR channel
            // registration, and any other value just returns false.
            switch (status)
            {
                // Login rejected; the message shows the invalid-login text with the ip and port
                // taken from the reply.
                case -4:
                    CloseInitPopupFromWorker();
                    // The taskbar is left at 99 of 100 in the Error state, the same as in each of
                    // the other failure branches that show a message.
                    Taskbar.SetProgressValue(99, 100);
                    Taskbar.SetProgressState(TaskbarProgressBarState.Error);
                    // MessageBox.Show blocks until the user dismisses it, so the undo steps below
                    // and the return to the caller wait for that.
                    System.Windows.MessageBox.Show(HtLang["MW:msgInvalidLogin"].ToString() + " (" + strDeviceIp + ":" + strDevicePort + ")", "Message", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                    // Undoes what was recorded before the controller call: the same key format,
                    // the name, and one decrement of IAddDeviceCount.
                    ListCurrentlyAddedAddr.Remove(strDeviceIp.ToLower() + ":" + strDevicePort);
                    ListCurrentlyAddedName.Remove(strDeviceName);
                    IAddDeviceCount--;

                    blnAddDeviceHelperResult = false;
                    StrAddedNvrIp = "";
                    break;
                // Statuses -3, 4 and 5 all show the same "not supported" message text.
                case -3:
                    CloseInitPopupFromWorker();
                    Taskbar.SetProgressValue(99, 100);
                    Taskbar.SetProgressState(TaskbarProgressBarState.Error);
                    System.Windows.MessageBox.Show(HtLang["MW:msgDeviceAt"].ToString() + " " + strDeviceIp + ":" + strDevicePort + " " + HtLang["MW:msgNotSupported"].ToString(), "Message", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                    ListCurrentlyAddedAddr.Remove(strDeviceIp.ToLower() + ":" + strDevicePort);
                    ListCurrentlyAddedName.Remove(strDeviceName);
                    IAddDeviceCount--;

                    blnAddDeviceHelperResult = false;
                    StrAddedNvrIp = "";
                    break;
                case -2:   // dont add triplet -- port not in use
                    CloseInitPopupFromWorker();
                    Taskbar.SetProgressValue(99, 100);
                    Taskbar.SetProgressState(TaskbarProgressBarState.Error);
                    // Besides the address, the message uses the localized "not added" text.
                    System.Windows.MessageBox.Show(strDeviceIp + ":" + strDevicePort + " " + HtLang["MW:msgNotAdded"].ToString(), "Message", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                    ListCurrentlyAddedAddr.Remove(strDeviceIp.ToLower() + ":" + strDevicePort);
                    ListCurrentlyAddedName.Remove(strDeviceName);
                    IAddDeviceCount--;

                    blnAddDeviceHelperResult = false;
                    StrAddedNvrIp = "";
                    break;
                case -1:  // dont add triplet -- http timeout
                    CloseInitPopupFromWorker();
                    Taskbar.SetProgressValue(99, 100);
                    Taskbar.SetProgressState(TaskbarProgressBarState.Error);
                    System.Windows.MessageBox.Show(HtLang["MW:msgNoResponseAt"].ToString() + " " + strDeviceIp + ":" + strDevicePort + ".", "Message", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    ListCurrentlyAddedAddr.Remove(strDeviceIp.ToLower() + ":" + strDevicePort);
                    ListCurrentlyAddedName.Remove(strDeviceName);
                    IAddDeviceCount--;

                    blnAddDeviceHelperResult = false;
                    StrAddedNvrIp = "";
                    break;
                case 0:  // dont add triplet -- http response ok, not melbetra device
                    CloseInitPopupFromWorker();
                    Taskbar.SetProgressValue(99, 100);
                    Taskbar.SetProgressState(TaskbarProgressBarState.Error);
                    System.Windows.MessageBox.Show(HtLang["MW:msgUnknownAt"].ToString() + " " + strDeviceIp + ":" + strDevicePort + ".", "Message", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                    ListCurrentlyAddedAddr.Remove(strDeviceIp.ToLower() + ":" + strDevicePort);
                    ListCurrentlyAddedName.Remove(strDeviceName);
                    IAddDeviceCount--;

                    blnAddDeviceHelperResult = false;
                    StrAddedNvrIp = "";
                    break;
                case 1:  // add singleton
                    // Sends Reload.cgi to the remote record ip and port held by Controller;
                    // statuses 2 and 3 send the same request.
                    Controller.RecordCGI(Controller.StrRemoteRecordIp, Controller.StrRemoteRecordPort, "Reload.cgi");
                    // The single device is complete, so the in-progress counter drops, while its
                    // address and name are left in the ListCurrentlyAdded lists.
                    IAddDeviceCount--;
                    blnAddDeviceHelperResult = true;
                    StrAddedNvrIp = "";
                    break;
                case 2: // add multi nvr
                    // These tags are only read for status 2, so replies with other statuses do not
                    // need them. totalChannels is the last channel number AddNVRChannel registers,
                    // e.g. 4 means channels 1 to 4.
                    channels = int.Parse(xdoc.GetElementsByTagName("totalChannels")[0].InnerText);      
                    string strDirectModelId = xdoc.GetElementsByTagName("modelId")[0].InnerText;
                    int isMulticast = int.Parse(xdoc.GetElementsByTagName("isMulticast")[0].InnerText);

                    string mac = xdoc.GetElementsByTagName("deviceMac")[0].InnerText;
                    string oemName = xdoc.GetElementsByTagName("oemName")[0].InnerText;
                    string format = xdoc.GetElementsByTagName("strLiveFormat")[0].InnerText;
                    int isPush = int.Parse(xdoc.GetElementsByTagName("push")[0].InnerText);

                    // This key is not lowercased, unlike ListCurrentlyAddedAddr; AddNVRChannel
                    // compares it with the reply's ip and port in the same form. Its index must
                    // equal that of the sublist created next, since both lists are read by one
                    // index, and that sublist first receives the recorder's own record, with its
                    // channels tag, before any channel entries.
                    ListCurrentlyAddedNvrAddr.Add(strDeviceIp + ":" + strDevicePort);

                    // create sublist
                    ListCurrentlyAddedNvrInfo.Add(new System.Collections.Generic.List<NVR>());

                    // add current device to sublist for querying later
                    ListCurrentlyAddedNvrInfo[ListCurrentlyAddedNvrInfo.Count - 1].Add( 
                        new NVR(
                            xdoc.GetElementsByTagName("deviceName")[0].InnerText,                          // 0   device name 
                            strDeviceIp,                                                                   // 1   ip address 
                            strDevicePort,                                                                 // 2   device port 
                            xdoc.GetElementsByTagName("directPort")[0].InnerText,                          // 3   direct port, usually 9000
                            int.Parse(xdoc.GetElementsByTagName("channel")[0].InnerText),                            // 4   channel
                            xdoc.GetElementsByTagName("deviceMac")[0].InnerText,                           // 5   mac address
                            strDirectModelId,                                                              // 6   model id
                            xdoc.GetElementsByTagName("directModelId")[0].InnerText,                       // 7   direct model id
                            xdoc.GetElementsByTagName("username")[0].InnerText,                            // 8   username
                            xdoc.GetElementsByTagName("password")[0].InnerText,                            // 9   password
                            xdoc.GetElementsByTagName("isNVR")[0].InnerText,                               // 10  is nvr
                            xdoc.GetElementsByTagName("isDVR")[0].InnerText,                               // 11  is dvr
                            xdoc.GetElementsByTagName("streamingPort")[0].InnerText,                       // 12  streaming port
                            xdoc.GetElementsByTagName("streamType")[0].InnerText,                          // 13  stream type, 1 for rtsp, 0 otherwise
                            xdoc.GetElementsByTagName("strMpeg4Resolution")[0].InnerText,                  // 14  resolution
                            xdoc.GetElementsByTagName("strMpeg4eventResolution")[0].InnerText,             // 15  resolution (event)
                            xdoc.GetElementsByTagName("strNeedMotion")[0].InnerText,                       // 16  is motion
                            xdoc.GetElementsByTagName("strNeedAlarm")[0].InnerText,                        // 17  is alarm
                            xdoc.GetElementsByTagName("strTriggerInfoPath")[0].InnerText,                  // 18  trigger info path
                            xdoc.GetElementsByTagName("strNormalLivePath")[0].InnerText,                   // 19  normal live path
                            xdoc.GetElementsByTagName("strLiveFormat")[0].InnerText,                       // 20  live format
                            xdoc.GetElementsByTagName("strPreAlarmPath")[0].InnerText,                     // 21  prealarm path
                            xdoc.GetElementsByTagName("alarmIn")[0].InnerText,                             // 22  alarm-in
                            xdoc.GetElementsByTagName("alarmOut")[0].InnerText,                            // 23  alarm-out
                            xdoc.GetElementsByTagName("multicastRecordIp")[0].InnerText,                   // 24  multicast record ip
                            xdoc.GetElementsByTagName("multicastRecordPort")[0].InnerText,                 // 25  multicast record port
                            xdoc.GetElementsByTagName("multicastPcIp")[0].InnerText,                       // 26  multicast pc ip
                            xdoc.GetElementsByTagName("multicastPcPort")[0].InnerText,                     // 27  multicast pc port
                            xdoc.GetElementsByTagName("multicastMobileIp")[0].InnerText,                   // 28  multicast mobile ip
                            xdoc.GetElementsByTagName("multicastMobilePort")[0].InnerText,                 // 29  multicast mobile port
                            xdoc.GetElementsByTagName("oemName")[0].InnerText,                             // 30  oem name
                            isMulticast,                                                                   // 31  is multicast
                            xdoc.GetElementsByTagName("clientIp")[0].InnerText,                            // 32  client ip
                            xdoc.GetElementsByTagName("clientPort")[0].InnerText,                          // 33  client port
                            xdoc.GetElementsByTagName("channels")[0].InnerText,                            // 34  total channels
                            xdoc.GetElementsByTagName("ezDeviceId")[0].InnerText,                          // 35  ezviz id
                            xdoc.GetElementsByTagName("vloss")[0].InnerText,                               // 36  video loss
                            xdoc.GetElementsByTagName("push")[0].InnerText                                 // 37  push
                        ));

                    // Only the part before the first underscore is passed on, e.g. "AB12_3"
                    // becomes "AB12"; an id without an underscore is unchanged. The record added
                    // above took its ezDeviceId from the reply's tag, not from this value.
                    if (ezDeviceId.Contains("_")) ezDeviceId = ezDeviceId.Split('_')[0];

                    // Initialization runs only for local devices with a valid IP when isInit is
                    // set; it finishes by starting the same channel walk as the branch below.
                    if (isInit && isLocal && blnIsValidIp)
                    {
                        InitMultiChannel(strDeviceName, strDeviceIp, strDevicePort, strDirectModelId, channels, username, password, isMulticast, ezDeviceId, isPush);
                    }
                    else
                    {
                        // add channels, else add ddns channels
                        if (blnIsValidIp)
                        {
                            // Starts the recursive registration at channel 1; it ends after
                            // channel totalChannels.
                            AddNVRChannel(strDeviceName, strDeviceIp, strDevicePort, 1, strDirectModelId, channels, username, password, isMulticast, MAX_DEVICES, blnIsValidIp, ezDeviceId, isPush);
                        }
                        else
                        {
                            // Devices that failed the IP check use the DDNS variant, which also
                            // receives the MAC address, OEM name and live format from the reply.
                            AddDdnsNVRChannel(strDeviceName, strDeviceIp, strDevicePort, 1, strDirectModelId, channels, username, password, isMulticast, MAX_DEVICES, blnIsValidIp, mac, oemName, format, isPush);
                        }
                    }

                    // Sent only after the whole channel walk has returned.
                    Controller.RecordCGI(Controller.StrRemoteRecordIp, Controller.StrRemoteRecordPort, "Reload.cgi");

                    blnAddDeviceHelperResult = true;
                    // Only status 2 leaves the recorder's address in StrAddedNvrIp; every other
                    // branch clears it.
                    StrAddedNvrIp = strDeviceIp;
                    break;
                case 3: // channels already added
                    // Nothing new is registered: the recorder is told to reload, totalChannels is
                    // reported through INewDeviceChannels and the in-progress counter is released.
                    Controller.RecordCGI(Controller.StrRemoteRecordIp, Controller.StrRemoteRecordPort, "Reload.cgi");

                    channels = int.Parse(xdoc.GetElementsByTagName("totalChannels")[0].InnerText);
                    IAddDeviceCount--;
                    blnAddDeviceHelperResult = true;
                    StrAddedNvrIp = "";
                    break;
                // Same handling and message as status -3.
                case 4:
                    CloseInitPopupFromWorker();
                    Taskbar.SetProgressValue(99, 100);
                    Taskbar.SetProgressState(TaskbarProgressBarState.Error);
                    System.Windows.MessageBox.Show(HtLang["MW:msgDeviceAt"].ToString() + " " + strDeviceIp + ":" + strDevicePort + " " + HtLang["MW:msgNotSupported"].ToString(), "Message", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                    ListCurrentlyAddedAddr.Remove(strDeviceIp.ToLower() + ":" + strDevicePort);
                    ListCurrentlyAddedName.Remove(strDeviceName);
                    IAddDeviceCount--;

                    blnAddDeviceHelperResult = false;
                    StrAddedNvrIp = "";
                    break;
                case 5:  // not supported
                    // Same as -3 except that the taskbar is updated before the popup close is
                    // queued.
                    Taskbar.SetProgressValue(99, 100);
                    Taskbar.SetProgressState(TaskbarProgressBarState.Error);
                    CloseInitPopupFromWorker();
                    System.Windows.MessageBox.Show(HtLang["MW:msgDeviceAt"].ToString() + " " + strDeviceIp + ":" + strDevicePort + " " + HtLang["MW:msgNotSupported"].ToString(), "Message", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                    ListCurrentlyAddedAddr.Remove(strDeviceIp.ToLower() + ":" + strDevicePort);
                    ListCurrentlyAddedName.Remove(strDeviceName);
                    IAddDeviceCount--;

                    blnAddDeviceHelperResult = false;
                    StrAddedNvrIp = "";
                    break;
                // Unlisted statuses show no message, leave the popup open and neither remove the
                // in-progress entries nor decrement IAddDeviceCount.
                default:  // nothing
                    blnAddDeviceHelperResult = false;
                    StrAddedNvrIp = "";
                    break;
            }

            // error tracking
            INewDeviceStatus = status;
            // Set on every path, including failures, so the last attempt's status, channel count
            // and reply address remain readable after the call.
            INewDeviceChannels = channels;
            StrNewDeviceName = strDeviceName;
            StrNewDeviceIp = strDeviceIp;
            StrNewDevicePort = strDevicePort;

            return blnAddDeviceHelperResult;
        }

        /// <summary>
        /// Runs the controller's multi-channel initialization for the whole recorder between two
        /// WorkerAdder progress messages, then registers its channels from 1 through channels.
        /// </summary>
        private void InitMultiChannel(string deviceName, string deviceIp, string devicePort, string modelId, int channels, string username, string password, int isMulticast, string ezDeviceId, int isPush)
        {
            WorkerAdder.ReportProgress(0, HtLang["MW:msgInitAt"].ToString() + " " + deviceIp + ":" + devicePort + "...");
            // Runs synchronously between the two progress messages, so the "complete" text follows
            // only once it has returned.
            Controller.InitMultiChannel(deviceIp, devicePort, channels, username, password);
            WorkerAdder.ReportProgress(0, HtLang["MW:msgInitCompleteAt"].ToString() + " " + deviceIp + ":" + devicePort + ".");
            // isNotDdns is passed as true because this path is reached only when the IP check
            // passed.
            AddNVRChannel(deviceName, deviceIp, devicePort, 1, modelId, channels, username, password, isMulticast, MAX_DEVICES, true, ezDeviceId, isPush);
        }

        /// <summary>
        /// Updates one existing NVR channel through Controller.UpdateNewChannel; the DDNS flag
        /// handed to the controller is the inverse of isNotDdns, and the reset flags and IsLocal
        /// come from the window's fields.
        /// </summary>
        private void UpdateNVRChannel(string deviceName, string deviceIp, string devicePort, int channel, string modelId, int maxChannels, string username, string password, int isMulticast, int maxDevices, bool isNotDdns, bool isOnline)
        {
            Controller.UpdateNewChannel(modelId, deviceName, deviceIp, devicePort, channel, 1, 0, username, password, "", true, isMulticast, MAX_DEVICES, IsResetFramerate, IsResetBitrate, false, IsLocal, (isNotDdns ? false : true), maxChannels, isOnline);

            // defaulting to old behavior of displaying messagebox
            if (!WorkerChannels.IsBusy)
            {
                // Only when WorkerChannels is idle does it reload the recorder and show a success
                // box naming the channel; updates made while that worker is running stay silent.
                Controller.RecordCGI(Controller.StrRemoteRecordIp, Controller.StrRemoteRecordPort, "Reload.cgi");
                System.Windows.MessageBox.Show(HtLang["MW:msgSuccess"].ToString() + " NVR CH" + channel + " " + HtLang["MW:msgAt"].ToString() + " " + deviceIp + ":" + devicePort + ".", "Message", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Registers one NVR channel, then recurses to the next until maxChannels is passed,
        /// collecting each channel in the recorder's sublist of ListCurrentlyAddedNvrInfo. That
        /// sublist and its address in ListCurrentlyAddedNvrAddr must already exist, as
        /// AddNewDeviceHelper creates them for status 2. After the last channel the collected
        /// records are saved in one AddNewDevicesToDatabase call; if the controller reports the
        /// device limit, the sublist is dropped and this method writes nothing to the database.
        /// </summary>
        private void AddNVRChannel(string deviceName, string deviceIp, string devicePort, int channel, string modelId, int maxChannels, string username, string password, int isMulticast, int maxDevices, bool isNotDdns, string ezDeviceId, int isPush)
        {
            // Each recursive call posts one progress message through WorkerChannels.
            WorkerChannels.ReportProgress(0, HtLang["MW:uiAddCh"].ToString() + " NVR " + HtLang["MW:msgAt"].ToString() + " " + deviceIp + ":" + devicePort + "...");

            // set vloss
            string strVloss = "Normal";
            // The video-loss value defaults to "Normal" and is replaced by the scanned device's
            // entry for this channel when a scan result exists for this ip and port and that entry
            // is not null.
            ScannedDevice sd = Controller.GetScannedDeviceByIpPort(deviceIp, devicePort);
            if (sd != null)
            {
                if (sd.DeviceVlossTable[channel] != null) strVloss = sd.DeviceVlossTable[channel].ToString(); 
            }

            // Registers this channel; the argument that is true for DDNS is the inverse of
            // isNotDdns, and strVloss travels with the request.
            XmlDocument xdoc = Controller.AddNewDevice(modelId, deviceName, deviceIp, devicePort, channel, 1, 0, username, password, "", false, isMulticast, MAX_DEVICES, IsResetFramerate, IsResetBitrate, false, IsLocal, (isNotDdns ? false : true), maxChannels, ezDeviceId, strVloss, "");

            // The reply's ip, port and channel, not the arguments, drive the sublist lookup and
            // the next recursion step.
            string strAddedDeviceIp = xdoc.GetElementsByTagName("deviceIp")[0].InnerText;
            string strAddedDevicePort = xdoc.GetElementsByTagName("devicePort")[0].InnerText;
            int intAddedChannel = int.Parse(xdoc.GetElementsByTagName("channel")[0].InnerText);

            // Finds the sublist paired with this recorder by comparing its ip:port key; if none
            // matches, the index stays 0 and the first sublist is used.
            int ListAddedIndex = 0;
            for (int i = 0; i < ListCurrentlyAddedNvrAddr.Count; i++)
            {
                if (ListCurrentlyAddedNvrAddr[i] == strAddedDeviceIp + ":" + strAddedDevicePort)
                {
                    ListAddedIndex = i;
                    break;
                }
            }

            // check if max devices is reached
            if (xdoc.GetElementsByTagName("maxDevicesExceeded")[0].InnerText.ToLower() == "true")
            {
                // Limit reached: the user is told, then the address, name, the recorder's key and
                // its sublist are removed and the counter released; no further channel is
                // attempted.
                System.Windows.MessageBox.Show(strAddedDeviceIp + ":" + strAddedDevicePort + " not added, maximum devices reached.", "Message", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                ListCurrentlyAddedAddr.Remove(strAddedDeviceIp.ToLower() + ":" + strAddedDevicePort);
                ListCurrentlyAddedName.Remove(deviceName);
                // RemoveAt on both lists with the same index keeps ListCurrentlyAddedNvrAddr and
                // ListCurrentlyAddedNvrInfo paired for later lookups.
                ListCurrentlyAddedNvrAddr.RemoveAt(ListAddedIndex);
                ListCurrentlyAddedNvrInfo.RemoveAt(ListAddedIndex);
                IAddDeviceCount--;
            }
            else
            {
                // Appends this channel's record; its total-channels field is fixed at "1", unlike
                // the recorder's own record added by AddNewDeviceHelper.
                ListCurrentlyAddedNvrInfo[ListAddedIndex].Add(
                    new NVR(
                        xdoc.GetElementsByTagName("deviceName")[0].InnerText,                          // 0   device name 
                        strAddedDeviceIp,                                                              // 1   ip address 
                        strAddedDevicePort,                                                            // 2   device port 
                        xdoc.GetElementsByTagName("directPort")[0].InnerText,                          // 3   direct port, usually 9000
                        intAddedChannel,                                                               // 4   channel
                        xdoc.GetElementsByTagName("deviceMac")[0].InnerText,                           // 5   mac address
                        xdoc.GetElementsByTagName("modelId")[0].InnerText,                             // 6   model id
                        xdoc.GetElementsByTagName("directModelId")[0].InnerText,                       // 7   direct model id
                        xdoc.GetElementsByTagName("username")[0].InnerText,                            // 8   username
                        xdoc.GetElementsByTagName("password")[0].InnerText,                            // 9   password
                        xdoc.GetElementsByTagName("isNVR")[0].InnerText,                               // 10  is nvr
                        xdoc.GetElementsByTagName("isDVR")[0].InnerText,                               // 11  is dvr
                        xdoc.GetElementsByTagName("streamingPort")[0].InnerText,                       // 12  streaming port
                        xdoc.GetElementsByTagName("streamType")[0].InnerText,                          // 13  stream type, 1 for rtsp, 0 otherwise
                        xdoc.GetElementsByTagName("strMpeg4Resolution")[0].InnerText,                  // 14  resolution
                        xdoc.GetElementsByTagName("strMpeg4eventResolution")[0].InnerText,             // 15  resolution (event)
                        xdoc.GetElementsByTagName("strNeedMotion")[0].InnerText,                       // 16  is motion
                        xdoc.GetElementsByTagName("strNeedAlarm")[0].InnerText,                        // 17  is alarm
                        xdoc.GetElementsByTagName("strTriggerInfoPath")[0].InnerText,                  // 18  trigger info path
                        xdoc.GetElementsByTagName("strNormalLivePath")[0].InnerText,                   // 19  normal live path
                        xdoc.GetElementsByTagName("strLiveFormat")[0].InnerText,                       // 20  live format
                        xdoc.GetElementsByTagName("strPreAlarmPath")[0].InnerText,                     // 21  prealarm path
                        xdoc.GetElementsByTagName("alarmIn")[0].InnerText,                             // 22  alarm-in
                        xdoc.GetElementsByTagName("alarmOut")[0].InnerText,                            // 23  alarm-out
                        xdoc.GetElementsByTagName("multicastRecordIp")[0].InnerText,                   // 24  multicast record ip
                        xdoc.GetElementsByTagName("multicastRecordPort")[0].InnerText,                 // 25  multicast record port
                        xdoc.GetElementsByTagName("multicastPcIp")[0].InnerText,                       // 26  multicast pc ip
                        xdoc.GetElementsByTagName("multicastPcPort")[0].InnerText,                     // 27  multicast pc port
                        xdoc.GetElementsByTagName("multicastMobileIp")[0].InnerText,                   // 28  multicast mobile ip
                        xdoc.GetElementsByTagName("multicastMobilePort")[0].InnerText,                 // 29  multicast mobile port
                        xdoc.GetElementsByTagName("oemName")[0].InnerText,                             // 30  oem name
                        int.Parse(xdoc.GetElementsByTagName("isMulticast")[0].InnerText),              // 31  is multicast
                        xdoc.GetElementsByTagName("clientIp")[0].InnerText,                            // 32  client ip
                        xdoc.GetElementsByTagName("clientPort")[0].InnerText,                          // 33  client port
                        "1",                                                                           // 34  total channels
                        xdoc.GetElementsByTagName("ezDeviceId")[0].InnerText,                          // 35  ezviz id
                        xdoc.GetElementsByTagName("vloss")[0].InnerText,                               // 36  video loss
                        xdoc.GetElementsByTagName("push")[0].InnerText                                 // 37  push
                    )
                );

                // The next channel number is the reply's channel plus one. For maxChannels 4 the
                // calls handle channels 1, 2, 3 and 4, and the fourth call sees 5 and goes to the
                // save branch.
                intAddedChannel++;

                if (intAddedChannel <= maxChannels)
                {
                    // Recursion depth grows by one per channel, so the whole walk, including the
                    // final save, finishes before the first call returns.
                    AddNVRChannel(deviceName, strAddedDeviceIp, strAddedDevicePort, intAddedChannel, modelId, maxChannels, username, password, isMulticast, MAX_DEVICES, isNotDdns, ezDeviceId, isPush);
                }
                else
                {
                    // Serializes the recorder's sublist as one <device> element per record, the
                    // recorder's own record first and then one per channel, e.g. five elements for
                    // a 4-channel recorder.
                    string strXml = "<nvr>";

                    // Looks up the sublist again by the ip:port key; if no entry matches, the XML
                    // is never completed and nothing is saved.
                    for (int i = 0; i < ListCurrentlyAddedNvrAddr.Count; i++)
                    {
                        if (ListCurrentlyAddedNvrAddr[i] == strAddedDeviceIp + ":" + strAddedDevicePort)
                        {
                            // Element names match the tags read from the controller replies, so
                            // each saved <device> carries the same fields the record was built
                            // from.
                            for (int j = 0; j < ListCurrentlyAddedNvrInfo[i].Count; j++)
                            {
                                strXml = strXml + "<device>" +
                                    "<deviceName>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].DeviceName) + "</deviceName>" +
                                    "<deviceIp>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].DeviceIp) + "</deviceIp>" +
                                    "<devicePort>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].DevicePort) + "</devicePort>" +
                                    "<directPort>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].DirectPort) + "</directPort>" +
                                    "<channel>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].Channel) + "</channel>" +
                                    "<deviceMac>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].DeviceMac) + "</deviceMac>" +
                                    "<modelId>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].ModelId) + "</modelId>" +
                                    "<directModelId>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].DirectModelId) + "</directModelId>" +
                                    "<username>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].Username) + "</username>" +
                                    "<password>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].Password) + "</password>" +
                                    "<isNVR>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].IsNVR) + "</isNVR>" +
                                    "<isDVR>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].IsDVR) + "</isDVR>" +
                                    "<streamingPort>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].StreamingPort) + "</streamingPort>" +
                                    "<streamType>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].StreamType) + "</streamType>" +
                                    "<strMpeg4Resolution>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].StrMpeg4Resolution) + "</strMpeg4Resolution>" +
                                    "<strMpeg4eventResolution>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].StrMpeg4eventResolution) + "</strMpeg4eventResolution>" +
                                    "<strNeedMotion>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].StrNeedMotion) + "</strNeedMotion>" +
                                    "<strNeedAlarm>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].StrNeedAlarm) + "</strNeedAlarm>" +
                                    "<strTriggerInfoPath>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].StrTriggerInfoPath) + "</strTriggerInfoPath>" +
                                    "<strNormalLivePath>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].StrNormalLivePath) + "</strNormalLivePath>" +
                                    "<strLiveFormat>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].StrLiveFormat) + "</strLiveFormat>" +
                                    "<strPreAlarmPath>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].StrPreAlarmPath) + "</strPreAlarmPath>" +
                                    "<alarmIn>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].AlarmIn) + "</alarmIn>" +
                                    "<alarmOut>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].AlarmOut) + "</alarmOut>" +
                                    "<multicastRecordIp>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].MulticastRecordIp) + "</multicastRecordIp>" +
                                    "<multicastRecordPort>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].MulticastRecordPort) + "</multicastRecordPort>" +
                                    "<multicastPcIp>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].MulticastPcIp) + "</multicastPcIp>" +
                                    "<multicastPcPort>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].MulticastPcPort) + "</multicastPcPort>" +
                                    "<multicastMobileIp>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].MulticastMobileIp) + "</multicastMobileIp>" +
                                    "<multicastMobilePort>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].MulticastMobilePort) + "</multicastMobilePort>" +
                                    "<oemName>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].OemName) + "</oemName>" +
                                    "<isMulticast>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].IsMulticast) + "</isMulticast>" +
                                    "<clientIp>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].ClientIp) + "</clientIp>" +
                                    "<clientPort>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].ClientPort) + "</clientPort>" +
                                    "<channels>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].Channels) + "</channels>" +
                                    "<ezDeviceId>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].EZDeviceId) + "</ezDeviceId>" +
                                    "<vloss>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].VLOSS) + "</vloss>" +
                                    "<push>" + EscapeXmlText(ListCurrentlyAddedNvrInfo[i][j].IsPush) + "</push>" +
                                    "</device>";
                            }

                            // Closed inside the match, so only a finished document reaches the
                            // save call.
                            strXml += "</nvr>";

                            // Hands the whole <nvr> document to AddNewDevicesToDatabase with
                            // MAX_DEVICES, true and the DDNS flag (the inverse of isNotDdns);
                            // break stops the search after the first matching key.
                            AddNewDevicesToDatabase(strXml, MAX_DEVICES, true, (isNotDdns ? false : true));
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns any value into text for an XML element body: Convert.ToString gives an empty
        /// string for null, and SecurityElement.Escape replaces &lt;, &gt;, &amp;, double and
        /// single quotes with entities, e.g. "A&amp;B" becomes "A&amp;amp;B".
        /// </summary>
        private static string EscapeXmlText(object value)
        {
            // The null-coalescing fallback returns an empty string if Escape ever yields null, so
            // callers always get a string.
            return System.Security.SecurityElement.Escape(Convert.ToString(value)) ?? "";
        }
        #endregion
    }
}
