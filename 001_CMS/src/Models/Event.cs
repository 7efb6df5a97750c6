/*
 * Holds one event row. The constructor copies its six strings unchanged, so EventTime stays text
 * in whatever form the caller gave, and comparing two events' times compares text, not dates.
 */
namespace VMS
{
    /// <summary>
    /// An event of a device as the event list shows it.
    /// </summary>
    public class Event
    {
        public Event(string id, string deviceId, string deviceName, string eventName, string eventTime, string snapshotPath)
        {
            Id = id;
            DeviceId = deviceId;
            DeviceName = deviceName;
            EventName = eventName;
            EventTime = eventTime;
            SnapshotPath = snapshotPath;
        }

        public string Id { get; set; }
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string EventName { get; set; }
        public string EventTime { get; set; }
        public string SnapshotPath { get; set; }
    }
}
