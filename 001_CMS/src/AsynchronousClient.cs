using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;

namespace VMS
{
    /// <summary>
    /// Sends a message (a JSON request) to another CMS client over TCP; the message ends with &lt;EOF&gt;.
    /// </summary>
    public static class AsynchronousClient
    {
        const int CONNECT_TIMEOUT = 2000;

        public static void StartClient(string ip, int port, string message)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    IAsyncResult ar = client.BeginConnect(ip, port, null, null);
                    if (!ar.AsyncWaitHandle.WaitOne(CONNECT_TIMEOUT))
                        return;
                    client.EndConnect(ar);
                    byte[] data = Encoding.UTF8.GetBytes(message + "<EOF>");
                    client.GetStream().Write(data, 0, data.Length);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("EXCEPTION IN StartClient: " + ex.Message);
            }
        }
    }
}
