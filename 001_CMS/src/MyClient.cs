using System;
using System.Net;

namespace VMS
{
    /// <summary>
    /// A WebClient that can ask with HEAD instead of GET, to learn whether a URL exists without downloading it.
    /// </summary>
    public class MyClient : WebClient
    {
        public bool HeadOnly { get; set; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            if (HeadOnly && request.Method == "GET")
                request.Method = "HEAD";
            return request;
        }
    }
}
