/*
 * Holds one recorder's block for the status board: its identity, its disk and hardware status
 * texts, and the list of its channel lights, which callers fill after construction.
 */
using System.Collections.Generic;

namespace HealthCheck
{
    // One NVR/DVR block of the status board
    public class MainBlockData
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Ip { get; set; }
        public int Port { get; set; }
        public string Hdd { get; set; }
        public string HddStat { get; set; }
        public string PwrStat { get; set; }
        public string FanStat { get; set; }
        public string Stat { get; set; } // Normal, Backup, Error or Offline
        public List<SubBlockData> ListChannel { get; set; }

        /// <summary>
        /// HddStat, PwrStat, FanStat and Stat stay null until set, while ListChannel starts empty,
        /// so channels can be added at once.
        /// </summary>
        public MainBlockData(int id, string name, string ip, int port, string hdd)
        {
            Id = id;
            Name = name;
            Ip = ip;
            Port = port;
            Hdd = hdd;
            ListChannel = new List<SubBlockData>();
        }
    }
}
