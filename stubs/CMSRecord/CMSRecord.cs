// Stand-in for the maker's record server CMS Record (CMSRecordT.exe, not in these sources), which the CMS starts
// from its folder as "CMSRecordT.exe 0 1 false <SQLite database file, empty on MySQL>" and commands over HTTP at
// record_remote's address (127.0.0.1, or one of this machine's: the CMS sees to it) and port. It records no video:
// it keeps the recording state that it is told per device of record_info that has a stream (StartRecord.cgi,
// StopRecord.cgi: Key is the device's id, so Key=0, which the main window sends first, names none), pushes the
// changes with the record folder's drive's size and free space (push.cgi), answers RecordStatus.cgi from that
// state, and answers the rest as a record server that holds no recordings (SearchRecordByDay.cgi finds none,
// Backup.cgi: 404).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using DataAccessLibrary;

namespace StandIns
{
    public class CMSRecord : HttpStandIn
    {
        readonly DataAccess DA;
        string StrRecDir;

        // The recording state by device id: "Recording" or "Stop"
        readonly Dictionary<string, string> DictRecStatus = new Dictionary<string, string>();

        static void Main(string[] args)
        {
            using (new CMSRecord(args.Length > 3 ? args[3] : ""))
                Thread.Sleep(Timeout.Infinite);
        }

        /// <param name="strDBFile">The SQLite database file; empty: MySQL, as the CMS's config file (CMS.exe.config) says</param>
        public CMSRecord(string strDBFile)
        {
            DA = strDBFile != "" ? new DataAccess("SQLite", strDBFile) : new DataAccess("MySQL", AppDomain.CurrentDomain.BaseDirectory + "CMS.exe.config");
            Reload();

            Handlers["Reload.cgi"] = query => Reload();
            Handlers["StartRecord.cgi"] = query => SetRecStatus(query["Key"], "Recording");
            Handlers["StopRecord.cgi"] = query => SetRecStatus(query["Key"], "Stop");
            Handlers["RecordStatus.cgi"] = query => StatusXml(DictRecStatus);
            Handlers["EnableSaveEvent.cgi"] = query => "OK";
            Handlers["SearchRecordByDay.cgi"] = query => "<RecordDatas />";
            StreamHandlers["push.cgi"] = Push;
            DataRow drRemote = DA.GetInfoData("SELECT ip, port FROM record_remote").Tables[0].Rows[0];
            Start(IPAddress.Parse(drRemote["ip"].ToString()), int.Parse(drRemote["port"].ToString()));
        }

        // The record folder and the devices, anew from the database
        string Reload()
        {
            StrRecDir = DA.GetInfoData("SELECT recording_path FROM av_recording_info").Tables[0].Rows[0]["recording_path"].ToString();
            DataTable dt = DA.GetInfoData("SELECT device_id FROM record_info WHERE stream_id <> 0 OR scaled_stream_id <> 0").Tables[0];
            lock (DictRecStatus)
            {
                List<string> listId = dt.Rows.Cast<DataRow>().Select(dr => dr["device_id"].ToString()).ToList();
                foreach (string id in DictRecStatus.Keys.Except(listId).ToList())
                    DictRecStatus.Remove(id);
                foreach (string id in listId.Where(id => !DictRecStatus.ContainsKey(id)))
                    DictRecStatus[id] = "Stop";
            }
            return "OK";
        }

        string SetRecStatus(string strKey, string strStatus)
        {
            lock (DictRecStatus)
            {
                if (strKey != null && DictRecStatus.ContainsKey(strKey))
                    DictRecStatus[strKey] = strStatus;
                Monitor.PulseAll(DictRecStatus);
            }
            return "OK";
        }

        string StatusXml(IEnumerable<KeyValuePair<string, string>> statuses)
        {
            StringBuilder sb = new StringBuilder("<RecordStatuss>\r\n");
            lock (DictRecStatus)
                foreach (KeyValuePair<string, string> kv in statuses)
                    sb.AppendFormat("<RecordStatus ID=\"{0}\"><Stream><Record Status=\"{1}\" /></Stream></RecordStatus>\r\n", kv.Key, kv.Value);
            return sb.Append("</RecordStatuss>\r\n").ToString();
        }

        // A <PushMessage> at once, then at every change and every second: the statuses changed since the last one
        // (recording ones in the first) and the record folder's drive
        void Push(NameValueCollection query, Stream stream)
        {
            Dictionary<string, string> dictPushed = new Dictionary<string, string>();
            while (true)
            {
                List<KeyValuePair<string, string>> listChanged;
                lock (DictRecStatus)
                {
                    listChanged = DictRecStatus.Where(kv => (dictPushed.ContainsKey(kv.Key) ? dictPushed[kv.Key] : "Stop") != kv.Value).ToList();
                    foreach (KeyValuePair<string, string> kv in listChanged)
                        dictPushed[kv.Key] = kv.Value;
                }
                DriveInfo drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(StrRecDir)));
                string strMessage = string.Format("--PushMessage\r\n<PushMessage>\r\n{0}<HDDInfos>\r\n<HDDInfo Name=\"{1}\" Total=\"{2}\" Free=\"{3}\" />\r\n</HDDInfos>\r\n</PushMessage>\r\n",
                    StatusXml(listChanged), drive.Name.TrimEnd('\\'), drive.TotalSize, drive.AvailableFreeSpace);
                byte[] message = Encoding.UTF8.GetBytes(strMessage);
                stream.Write(message, 0, message.Length);
                lock (DictRecStatus)
                    Monitor.Wait(DictRecStatus, 1000);
            }
        }
    }
}
