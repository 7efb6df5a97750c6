// Stand-in for a recorder (NVR/DVR) on the network: a plain HTTP server on 127.0.0.1 that answers
// the CGI requests that the CMS and the HealthCheck send to a device. It is started by the tests;
// each kind of request is answered by a handler of the partial files beside this one.
// HttpStandIn, its small HTTP server, serves the record server's (stubs/CMSRecord) and the licence server's
// (stubs/LicenseServer) stand-ins too.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace StandIns
{
    public class HttpStandIn : IDisposable
    {
        TcpListener Listener;
        protected readonly Dictionary<string, Func<NameValueCollection, string>> Handlers =
            new Dictionary<string, Func<NameValueCollection, string>>(StringComparer.OrdinalIgnoreCase);
        // Requests answered by a stream that goes on until the client goes
        protected readonly Dictionary<string, Action<NameValueCollection, Stream>> StreamHandlers =
            new Dictionary<string, Action<NameValueCollection, Stream>>(StringComparer.OrdinalIgnoreCase);
        // The requests that post a body (its Content-Length bytes follow the headers)
        protected readonly Dictionary<string, Func<NameValueCollection, byte[], string>> BodyHandlers =
            new Dictionary<string, Func<NameValueCollection, byte[], string>>(StringComparer.OrdinalIgnoreCase);

        public int Port { get { return ((IPEndPoint)Listener.LocalEndpoint).Port; } }

        // Every request that the server was asked, path and query
        public List<string> ListRequest = new List<string>();

        // Serves on address:port (0: a free port) once the handlers are registered
        protected void Start(IPAddress address, int port)
        {
            Listener = new TcpListener(address, port);
            Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = Listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                catch (InvalidOperationException) { return; } // stopped
                new Thread(() => Answer(client)) { IsBackground = true }.Start();
            }
        }

        void Answer(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                string[] requestLine = ReadLine(stream).Split(' ');
                string strHeader;
                int iLength = 0;
                while ((strHeader = ReadLine(stream)) != "")
                {
                    if (strHeader.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                        iLength = int.Parse(strHeader.Substring("Content-Length:".Length).Trim());
                    else if (strHeader.Equals("Expect: 100-continue", StringComparison.OrdinalIgnoreCase))
                        Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                }
                if (requestLine.Length < 2)
                    return;
                byte[] posted = new byte[iLength];
                int iRead = 0, iCount = 1;
                while (iRead < iLength && iCount > 0)
                    iRead += iCount = stream.Read(posted, iRead, iLength - iRead);
                Array.Resize(ref posted, iRead);

                string[] target = requestLine[1].TrimStart('/').Split(new[] { '?' }, 2);
                lock (ListRequest)
                    ListRequest.Add(requestLine[1]);
                NameValueCollection query = HttpUtility.ParseQueryString(target.Length > 1 ? target[1] : "");

                Action<NameValueCollection, Stream> streamHandler;
                if (StreamHandlers.TryGetValue(target[0], out streamHandler))
                {
                    try
                    {
                        Write(stream, "HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nConnection: close\r\n\r\n");
                        streamHandler(query, stream);
                    }
                    catch (IOException) { } // the client went
                    return;
                }

                Func<NameValueCollection, string> handler;
                Func<NameValueCollection, byte[], string> bodyHandler;
                string strStatus = "200 OK", strBody;
                if (Handlers.TryGetValue(target[0], out handler))
                    strBody = handler(query);
                else if (BodyHandlers.TryGetValue(target[0], out bodyHandler))
                    strBody = bodyHandler(query, posted);
                else
                {
                    strStatus = "404 Not Found";
                    strBody = "";
                }

                byte[] body = Encoding.UTF8.GetBytes(strBody);
                Write(stream, string.Format("HTTP/1.1 {0}\r\nContent-Type: text/plain\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n", strStatus, body.Length));
                stream.Write(body, 0, body.Length);
            }
        }

        // A line of the request, read byte by byte so that the body after the headers stays in the stream
        static string ReadLine(Stream stream)
        {
            StringBuilder sb = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
                sb.Append((char)b);
            return sb.ToString().TrimEnd('\r');
        }

        static void Write(Stream stream, string strText)
        {
            byte[] data = Encoding.ASCII.GetBytes(strText);
            stream.Write(data, 0, data.Length);
        }

        public virtual void Dispose()
        {
            Listener.Stop();
        }
    }

    public partial class Recorder : HttpStandIn
    {
        public Recorder()
        {
            RegisterHealthCheckHandlers();
            RegisterCmsHandlers();
            Start(IPAddress.Loopback, 0);
        }

        partial void RegisterHealthCheckHandlers();
        partial void RegisterCmsHandlers();

        public override void Dispose()
        {
            base.Dispose();
            SearchListener.Close();
        }
    }
}
