// Stand-in for the vendor's license server (activation, online status, version check): an HTTP server on 127.0.0.1
// that refuses every request ("-1"). The CMS reaches it through system_config.vendor_url.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandIns
{
    public class LicenseServer : IDisposable
    {
        readonly TcpListener Listener = new TcpListener(IPAddress.Loopback, 0);

        public string Url { get { return "http://127.0.0.1:" + ((IPEndPoint)Listener.LocalEndpoint).Port; } }

        public LicenseServer()
        {
            Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (true)
            {
                try
                {
                    using (TcpClient client = Listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    {
                        StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                        while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                        byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\n-1");
                        stream.Write(answer, 0, answer.Length);
                    }
                }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                catch (InvalidOperationException) { return; } // stopped
            }
        }

        public void Dispose()
        {
            Listener.Stop();
        }
    }
}
