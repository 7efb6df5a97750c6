using System;

namespace VMS
{
    /// <summary>
    /// A request that one CMS sends another over a socket, as JSON: a command, the sender's account and its data.
    /// </summary>
    public class Request
    {
        public Request(string command, string username, string password, EventData data)
        {
            Command = command;
            Username = username;
            Password = password;
            Data = data;
        }

        public string Command { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public EventData Data { get; set; }
    }

    /// <summary>
    /// An event pushed to the other CMS clients: the device, the channel and what happened when.
    /// </summary>
    public class EventData
    {
        public EventData(int deviceId, string ip, int port, int channel, string deviceName, int deviceType, int eventType, string eventName, DateTime eventTime)
        {
            DeviceId = deviceId;
            Ip = ip;
            Port = port;
            Channel = channel;
            DeviceName = deviceName;
            DeviceType = deviceType;
            EventType = eventType;
            EventName = eventName;
            EventTime = eventTime;
        }

        public int DeviceId { get; set; }
        public string Ip { get; set; }
        public int Port { get; set; }
        public int Channel { get; set; }
        public string DeviceName { get; set; }
        public int DeviceType { get; set; }
        public int EventType { get; set; }
        public string EventName { get; set; }
        public DateTime EventTime { get; set; }
    }
}
