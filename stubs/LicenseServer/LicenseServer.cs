// Stand-in for the vendor's license server (activation, online status, version check): an HTTP server on 127.0.0.1
// that refuses each request the CMS sends it ("-1"). The CMS reaches it through system_config.vendor_url.
using System.Net;

namespace StandIns
{
    public class LicenseServer : HttpStandIn
    {
        public string Url { get { return "http://127.0.0.1:" + Port; } }

        // The pages the Controller's AskVendor asks
        public LicenseServer()
        {
            foreach (string strPage in new[] { "Activate.aspx", "CheckLicense.aspx", "Online.aspx", "CMSVersion.aspx" })
                Handlers[strPage] = query => "-1";
            Start(IPAddress.Loopback, 0);
        }
    }
}
