// Stand-in for the maker's device library QAVTECH.CGI (not served): GetRecordData finds the device's address and
// login in the program's database and asks the device over HTTP for its recordings, one "channel,begin,end" a line
// (cgi-bin/user/RecordData.cgi?action=list, a request of this stand-in's own, answered by stubs/Recorder).
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using DataAccessLibrary;

namespace QAVTECH.CGI
{
    public class CGI
    {
        public class CQRecord
        {
            public DateTime Begin;
            public DateTime End;
        }

        public class CQSearchResult
        {
            public int Channel;
            public List<CQRecord> Recrods = new List<CQRecord>();
        }

        public class CQRecordSearchResult
        {
            public List<CQSearchResult> SearchResults = new List<CQSearchResult>();
        }

        // The HealthCheck's database: avm600system.db3, or MySQL where the file dbclass says so
        static DataAccess OpenDatabase()
        {
            string strDBClass = "SQLite";
            string strConnKey = "avm600system.db3";
            if (File.Exists("dbclass"))
            {
                strDBClass = File.ReadAllText("dbclass");
                if (strDBClass.Contains("MySQL"))
                    strConnKey = "MainControlPanel.exe.config";
            }
            return new DataAccess(strDBClass, strConnKey);
        }

        // The device's recordings by channel; none when the device is unknown or does not answer
        public CQRecordSearchResult GetRecordData(int iDeviceID)
        {
            CQRecordSearchResult result = new CQRecordSearchResult();
            DataTable dt = OpenDatabase().GetInfoData("SELECT SourceIp, SourcePort, SourceUserId, SourceUserPw FROM avmediaserver WHERE DeviceId = " + iDeviceID).Tables[0];
            if (dt.Rows.Count == 0)
                return result;
            DataRow dr = dt.Rows[0];

            string strAnswer;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}:{1}/cgi-bin/user/RecordData.cgi?action=list", dr["SourceIp"], dr["SourcePort"]));
                request.Timeout = 20000;
                request.Proxy = null;
                request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(dr["SourceUserId"] + ":" + dr["SourceUserPw"]));
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    strAnswer = reader.ReadToEnd();
            }
            catch (WebException ex)
            {
                Debug.WriteLine("GetRecordData: " + ex.Message);
                return result;
            }

            Dictionary<int, CQSearchResult> dictChannel = new Dictionary<int, CQSearchResult>();
            foreach (string strLine in strAnswer.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = strLine.Trim().Split(',');
                int iCh = int.Parse(fields[0]);
                if (!dictChannel.ContainsKey(iCh))
                {
                    dictChannel[iCh] = new CQSearchResult { Channel = iCh };
                    result.SearchResults.Add(dictChannel[iCh]);
                }
                dictChannel[iCh].Recrods.Add(new CQRecord
                {
                    Begin = DateTime.ParseExact(fields[1], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                    End = DateTime.ParseExact(fields[2], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                });
            }
            return result;
        }
    }
}
