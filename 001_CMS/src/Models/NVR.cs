/*
 * Carries the settings of one channel of a device being added, all passed through one positional
 * constructor and copied unchanged into properties. Apart from Channel and IsMulticast, which are
 * ints, every value is a string exactly as the caller read it. Nothing here is validated or
 * derived, so the code that later writes the channels depends on the caller having filled each
 * field correctly.
 */
namespace VMS
{
    /// <summary>
    /// A channel of an NVR being added: the fields of its &lt;device&gt; element, kept until all its channels are written at once.
    /// </summary>
    public class NVR
    {
        /// <summary>
        /// Of the 38 positional arguments, only channel and isMulticast are ints. The rest are
        /// adjacent strings, so a misordered call (for example, multicastPcIp swapped with
        /// multicastPcPort) still compiles and stores the wrong values.
        /// </summary>
        public NVR(string deviceName, string deviceIp, string devicePort, string directPort, int channel, string deviceMac, string modelId,
                   string directModelId, string username, string password, string isNVR, string isDVR, string streamingPort,
                   string streamType, string strMpeg4Resolution, string strMpeg4eventResolution, string strNeedMotion, string strNeedAlarm,
                   string strTriggerInfoPath, string strNormalLivePath, string strLiveFormat, string strPreAlarmPath, string alarmIn,
                   string alarmOut, string multicastRecordIp, string multicastRecordPort, string multicastPcIp, string multicastPcPort,
                   string multicastMobileIp, string multicastMobilePort, string oemName, int isMulticast, string clientIp,
                   string clientPort, string channels, string ezDeviceId, string vloss, string isPush)
        {
            DeviceName = deviceName;
            DeviceIp = deviceIp;
            DevicePort = devicePort;
            DirectPort = directPort;
            // Channel is an int while Channels below is a string. They are separate fields, and
            // nothing here keeps them consistent.
            Channel = channel;
            DeviceMac = deviceMac;
            ModelId = modelId;
            DirectModelId = directModelId;
            Username = username;
            Password = password;
            IsNVR = isNVR;
            IsDVR = isDVR;
            StreamingPort = streamingPort;
            StreamType = streamType;
            StrMpeg4Resolution = strMpeg4Resolution;
            StrMpeg4eventResolution = strMpeg4eventResolution;
            StrNeedMotion = strNeedMotion;
            StrNeedAlarm = strNeedAlarm;
            StrTriggerInfoPath = strTriggerInfoPath;
            StrNormalLivePath = strNormalLivePath;
            StrLiveFormat = strLiveFormat;
            StrPreAlarmPath = strPreAlarmPath;
            AlarmIn = alarmIn;
            AlarmOut = alarmOut;
            MulticastRecordIp = multicastRecordIp;
            MulticastRecordPort = multicastRecordPort;
            MulticastPcIp = multicastPcIp;
            MulticastPcPort = multicastPcPort;
            MulticastMobileIp = multicastMobileIp;
            MulticastMobilePort = multicastMobilePort;
            OemName = oemName;
            // Here IsMulticast is an int, whereas Device.IsMulticast is a string, so moving the
            // value between the two types needs a conversion.
            IsMulticast = isMulticast;
            ClientIp = clientIp;
            ClientPort = clientPort;
            Channels = channels;
            EZDeviceId = ezDeviceId;
            VLOSS = vloss;
            // Like IsNVR and IsDVR, this flag stays a string as given and is never checked.
            IsPush = isPush;
        }

        public string DeviceName { get; set; }
        public string DeviceIp { get; set; }
        public string DevicePort { get; set; }
        public string DirectPort { get; set; }
        public int Channel { get; set; }
        public string DeviceMac { get; set; }
        public string ModelId { get; set; }
        public string DirectModelId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string IsNVR { get; set; }
        public string IsDVR { get; set; }
        public string StreamingPort { get; set; }
        public string StreamType { get; set; }
        public string StrMpeg4Resolution { get; set; }
        public string StrMpeg4eventResolution { get; set; }
        public string StrNeedMotion { get; set; }
        public string StrNeedAlarm { get; set; }
        public string StrTriggerInfoPath { get; set; }
        public string StrNormalLivePath { get; set; }
        public string StrLiveFormat { get; set; }
        public string StrPreAlarmPath { get; set; }
        public string AlarmIn { get; set; }
        public string AlarmOut { get; set; }
        public string MulticastRecordIp { get; set; }
        public string MulticastRecordPort { get; set; }
        public string MulticastPcIp { get; set; }
        public string MulticastPcPort { get; set; }
        public string MulticastMobileIp { get; set; }
        public string MulticastMobilePort { get; set; }
        public string OemName { get; set; }
        public int IsMulticast { get; set; }
        public string ClientIp { get; set; }
        public string ClientPort { get; set; }
        public string Channels { get; set; }
        public string EZDeviceId { get; set; }
        public string VLOSS { get; set; }
        public string IsPush { get; set; }
    }
}
