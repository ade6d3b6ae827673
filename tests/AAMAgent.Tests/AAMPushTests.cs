using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace AAMAgent.Tests
{
    // Mono cannot run StringModel's texts without WPF (its catch calls MessageBox), so they are not tested here.
    public class AAMPushTests
    {
        // Plays a push server on 127.0.0.1: takes the client's identity, lets it in, then pushes lines.
        sealed class PushServer : IDisposable
        {
            readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
            public int Port { get { return ((IPEndPoint)m_listener.LocalEndpoint).Port; } }
            public string Identity;
            TcpClient m_client;
            StreamWriter m_writer;

            public PushServer() { m_listener.Start(); }

            public void Accept()
            {
                m_client = m_listener.AcceptTcpClient();
                NetworkStream stream = m_client.GetStream();
                Identity = new StreamReader(stream).ReadLine();
                m_writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                m_writer.WriteLine("OK|token1");
            }

            public void Push(string line) { m_writer.WriteLine(line); }
            public void Drop() { m_client.Close(); }
            public void Dispose() { m_client?.Close(); m_listener.Stop(); }
        }

        static AAMPush Connect(PushServer server, BlockingCollection<string> received)
        {
            AAMPush push = new AAMPush();
            push._pushRecvComplete = new AAMCSLibrary.OnPushRecvComplete(received.Add);
            Thread accept = new Thread(server.Accept);
            accept.Start();
            Assert.True(push.ConnectServer("127.0.0.1", server.Port, "S1", "user1", "AAMClient"));
            accept.Join();
            return push;
        }

        static string Next(BlockingCollection<string> received)
        {
            string msg;
            Assert.True(received.TryTake(out msg, 5000));
            return msg;
        }

        [Fact]
        public void ApprovalPushReachesTheHandlerAsItsJson()
        {
            var received = new BlockingCollection<string>();
            using (PushServer server = new PushServer())
            {
                AAMPush push = Connect(server, received);
                Assert.Equal("S1|user1|AAMClient", server.Identity);

                string json = "{\"push_type\":\"tpApproval\",\"user_name\":\"Kim\",\"userid\":\"kim01\",\"servicesite_url\":\"https://approve.example/1\"}";
                server.Push(json);
                Assert.Equal(json, Next(received));
                push.Disconnect();
            }
        }

        [Fact]
        public void ConnectionNoticeIsFormattedInThreeLines()
        {
            var received = new BlockingCollection<string>();
            using (PushServer server = new PushServer())
            {
                AAMPush push = Connect(server, received);
                server.Push("{\"userid\":\"kim01\",\"user_name\":\"Kim\",\"pc_nickname\":\"PC-7\",\"connection_time\":\"2026-12-14 10:00\",\"os_type\":\"W\",\"ip\":\"127.0.0.7\"}");
                Assert.Equal("127.0.0.7 ( PC-7 )\nKim (kim01) 접속\n2026-12-14 10:00", Next(received));

                server.Push("{\"userid\":\"lee\",\"user_name\":\"Lee\",\"connection_time\":\"t\",\"os_type\":\"M\",\"ip\":\"127.0.0.8\"}");
                Assert.Equal("127.0.0.8 \nLee (lee) 접속\nt", Next(received));
                push.Disconnect();
            }
        }

        [Fact]
        public void PushCheckReconnectsAfterTheServerDrops()
        {
            var received = new BlockingCollection<string>();
            using (PushServer server = new PushServer())
            {
                AAMPush push = Connect(server, received);
                server.Drop();
                for (int i = 0; i < 50 && push.IsConnected(); i++)
                    Thread.Sleep(100);
                Assert.False(push.IsConnected());

                Thread accept = new Thread(server.Accept);
                accept.Start();
                Assert.True(push.PushCheck());
                accept.Join();
                Assert.True(push.IsConnected());

                server.Push("{\"push_type\":\"tpApproval\"}");
                Assert.Equal("{\"push_type\":\"tpApproval\"}", Next(received));
                push.Disconnect();
            }
        }

        [Fact]
        public void SavePushServerIPKeepsTheOtherSections()
        {
            string path = Path.Combine(Path.GetTempPath(), "aam-" + Guid.NewGuid().ToString("N") + ".ini");
            File.WriteAllText(path, "[Other]\nKey=Value\n\n[AAMAgent]\nPushServerIP=1.1.1.1\nMode=2\n");
            Common.g_IniFile = path;

            Common.SavePushServerIP("127.0.0.9");

            AAMCSLibrary.IniFile ini = new AAMCSLibrary.IniFile();
            ini.Load(path, false);
            Assert.Equal("127.0.0.9", ini["AAMAgent"]["PushServerIP"]);
            Assert.Equal("2", ini["AAMAgent"]["Mode"]);
            Assert.Equal("Value", ini["Other"]["Key"]);
        }
    }
}
