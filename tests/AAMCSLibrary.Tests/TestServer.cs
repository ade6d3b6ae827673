using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace AAMCSLibrary.Tests
{
    /// <summary>
    /// An HttpListener on 127.0.0.1 that answers one request and keeps what arrived.
    /// </summary>
    sealed class TestServer : IDisposable
    {
        readonly HttpListener m_listener = new HttpListener();
        public readonly string Url;
        public string Body;
        public string CookieHeader;
        public Task Served;

        public TestServer(int status, string reply, string setCookie = null)
        {
            int port = FreePort();
            Url = string.Format("http://127.0.0.1:{0}/", port);
            m_listener.Prefixes.Add(Url);
            m_listener.Start();
            Served = Task.Run(() =>
            {
                HttpListenerContext ctx = m_listener.GetContext();
                using (StreamReader sr = new StreamReader(ctx.Request.InputStream))
                    Body = sr.ReadToEnd();
                CookieHeader = ctx.Request.Headers["Cookie"];
                ctx.Response.StatusCode = status;
                if (setCookie != null)
                    ctx.Response.Headers.Add("Set-Cookie", setCookie);
                byte[] data = System.Text.Encoding.UTF8.GetBytes(reply);
                ctx.Response.OutputStream.Write(data, 0, data.Length);
                ctx.Response.Close();
            });
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            m_listener.Close();
        }
    }
}
