// Stand-in for a recorder (see Recorder.cs): the recordings that it holds, as the HealthCheck's device library
// (stubs/QAVTECH/CGI.cs) asks for them: one "channel,begin,end" a line, by channel and time.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace StandIns
{
    public partial class Recorder
    {
        public class Recording
        {
            public int Channel;
            public DateTime Begin;
            public DateTime End;
        }

        // The recordings on the recorder's disks (the tests fill it)
        public List<Recording> ListRecording = new List<Recording>();

        partial void RegisterHealthCheckHandlers()
        {
            Handlers["cgi-bin/user/RecordData.cgi"] = query =>
            {
                if (query["action"] != "list")
                    return "";
                StringBuilder sb = new StringBuilder();
                foreach (Recording rec in ListRecording.OrderBy(r => r.Channel).ThenBy(r => r.Begin))
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0},{1:yyyy-MM-dd HH:mm:ss},{2:yyyy-MM-dd HH:mm:ss}\n", rec.Channel, rec.Begin, rec.End);
                return sb.ToString();
            };
        }
    }
}
