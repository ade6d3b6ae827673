using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AAMCSLibrary.Tests
{
    public class FuncTests
    {
        static string Temp()
        {
            string dir = Path.Combine(Path.GetTempPath(), "aamlib-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void WriteLogKeepsErrorsAndDropsInfoByLevelMask()
        {
            string pd = Temp();
            Environment.SetEnvironmentVariable("PROGRAMDATA", pd);
            Func.InitLog("LibTest");

            Func.WriteLog(Func.LV_ERR, "{0} error line {1}", Func.LogPos("Test"), 1);
            Func.WriteLog(Func.LV_INF, "{0} info line", Func.LogPos("Test"));

            string path = string.Format(@"{0}\AutoPassword Access Manager\Log\{1}\LibTest_{2}.log", pd, DateTime.Today.ToString("yyyyMM"), DateTime.Today.ToString("yyyyMMdd"));
            string text = File.ReadAllText(path);
            Assert.Contains("error line 1", text);
            Assert.Contains("<Exception>", text);
            Assert.Contains("[Test][", text);
            Assert.DoesNotContain("info line", text);
        }

        [Fact]
        public void ModifyRegistryReadsBackWhatItWrote()
        {
            ModifyRegistry reg = new ModifyRegistry();
            reg.Write("LIBTESTSTR", "abc", RegistryValueKind.String);
            reg.Write("LIBTESTDW", 42, RegistryValueKind.DWord);

            Assert.Equal("abc", reg.Read("LibTestStr", "x"));
            Assert.Equal(42, reg.DwordRead("LibTestDw", 0));
            Assert.Equal("dflt", reg.Read("LibTestMissing", "dflt"));
            Assert.Equal(7, reg.DwordRead("LibTestMissing", 7));
        }

        [Fact]
        public void AAMttpPostRelaysJsonAndKeepsSessionCookie()
        {
            using (TestServer srv = new TestServer(200, "{\"r\":1}", "JSESSIONID_BDP=sess1; Path=/"))
            {
                TestRegistry.Set("AHP0", srv.Url + "api");
                TestRegistry.Set("AHP1", "{\"q\":2}");
                TestRegistry.Set("LastCookie", "");
                TestRegistry.Set("AHP", 0);
                HttpThreadData htd = new HttpThreadData();

                Func.AAMttpPost(htd).Wait();

                Assert.Equal("{\"q\":2}", srv.Body);
                ModifyRegistry reg = new ModifyRegistry();
                Assert.Equal("200", reg.Read("AHP0"));
                Assert.Equal("{\"r\":1}", reg.Read("AHP1"));
                Assert.Equal(1, reg.DwordRead("AHP"));
                Assert.True(htd.bFinish);
                Assert.Equal("JSESSIONID=sess1", TestRegistry.Raw("LastCookie"));
            }

            // The next call sends the stored cookie back.
            using (TestServer srv = new TestServer(200, "{}"))
            {
                TestRegistry.Set("AHP0", srv.Url);
                TestRegistry.Set("LastCookie", "JSESSIONID=sess1");
                Func.AAMttpPost(new HttpThreadData()).Wait();
                Assert.Contains("JSESSIONID=sess1", srv.CookieHeader);
            }
        }

        [Fact]
        public void AAMttpPostLeavesRelayResetOnServerError()
        {
            using (TestServer srv = new TestServer(500, "boom"))
            {
                TestRegistry.Set("AHP0", srv.Url);
                TestRegistry.Set("AHP1", "{}");
                TestRegistry.Set("LastCookie", "");
                HttpThreadData htd = new HttpThreadData();

                Func.AAMttpPost(htd).Wait();

                ModifyRegistry reg = new ModifyRegistry();
                Assert.Equal("0", reg.Read("AHP0"));
                Assert.Equal("", reg.Read("AHP1"));
                Assert.False(htd.bFinish);
            }
        }

        [Fact]
        public void GetHttpPOSTSendsFormAndReportsRefusedConnection()
        {
            using (TestServer srv = new TestServer(200, "done"))
            {
                int err = 0;
                Assert.Equal("done", Func.GetHttpPOST("a=1&b=2", srv.Url, "UTF-8", ref err));
                Assert.Equal("a=1&b=2", srv.Body);
                Assert.Equal(0, err);
            }

            int code = 0;
            Assert.Equal("", Func.GetHttpPOST("x=1", "http://127.0.0.1:" + TestServer.FreePort() + "/", "UTF-8", ref code));
            Assert.Equal(-1, code);
        }

        [Fact]
        public void RequestCmdSSOPostsTheCommandToTheLocalPort()
        {
            using (TestServer srv = new TestServer(200, "ok"))
            {
                Assert.Equal("ok", Func.RequestCmdSSO("cmd=logon", new Uri(srv.Url).Port));
                srv.Served.Wait(5000);
                Assert.Equal("cmd=logon", srv.Body);
            }
        }

        [Fact]
        public void KillAAMAgentTrayByTcpSendsStopToTheTrayServer()
        {
            string received = null;
            ManualResetEvent got = new ManualResetEvent(false);
            TcpServer server = new TcpServer(o => { received = (string)o; got.Set(); return "n|"; }, 8);
            server.StartServer("127.0.0.1", 45454);
            try
            {
                Func.KillAAMAgentTrayByTcp();
                Assert.True(got.WaitOne(5000));
                Assert.Equal("stop", received);
            }
            finally
            {
                server.StopServer();
            }
        }

        [Fact]
        public void TcpServerAnswersAYesHandlerWithOnePaddedFrame()
        {
            int port = TestServer.FreePort();
            TcpServer server = new TcpServer(o => "y|pong", 16);
            server.StartServer("127.0.0.1", port);
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", port))
                {
                    NetworkStream stream = client.GetStream();
                    stream.Write(Encoding.ASCII.GetBytes("ping"), 0, 4);
                    byte[] frame = new byte[16];
                    int n = 0;
                    while (n < 16)
                        n += stream.Read(frame, n, 16 - n);
                    Assert.Equal("pong", Encoding.ASCII.GetString(frame, 0, 4));
                    Assert.Equal(new byte[12], frame.Skip(4).ToArray());
                }
            }
            finally
            {
                server.StopServer();
            }
        }

        [Fact]
        public void TcpServerStartsAgainAfterAFailedStartAndClosesAClientItTurnsAway()
        {
            int port = TestServer.FreePort();
            TcpListener taken = new TcpListener(System.Net.IPAddress.Loopback, port);
            taken.Start();
            TcpServer server = new TcpServer(o => "n|", 8);
            server.StartServer("127.0.0.1", port);
            taken.Stop();
            server.StartServer("127.0.0.1", port);
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", port))
                {
                    NetworkStream stream = client.GetStream();
                    stream.ReadTimeout = 5000;
                    stream.Write(Encoding.ASCII.GetBytes("stop"), 0, 4);
                    Assert.Equal(0, stream.Read(new byte[8], 0, 8));
                }
            }
            finally
            {
                server.StopServer();
            }
        }

        [Fact]
        public void StartAAMAgentTrayLaunchesTheAgentThroughApplicationLoader()
        {
            string dir = Temp();
            string record = Path.Combine(dir, "args.txt");
            File.WriteAllText(Path.Combine(dir, "AAMAgent.exe"), "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"" + record + "\"\n");
            Process.Start("chmod", "+x " + Path.Combine(dir, "AAMAgent.exe")).WaitForExit();

            TestRegistry.Set("AAMAgentType", "");
            Assert.False(Func.StartAAMAgentTray(dir + "/", 1));
            Thread.Sleep(500);
            Assert.False(File.Exists(record));

            TestRegistry.Set("AAMAgentType", "0,1");
            TestRegistry.Set("InstallerLanguage", "1042");
            TestRegistry.Set("PushServerInfo", "S1|host0,host1|9000");
            TestRegistry.Set("UserID", "user1");
            Func.StartAAMAgentTray(dir + "/", 1);

            for (int i = 0; i < 50 && !File.Exists(record); i++)
                Thread.Sleep(100);
            Thread.Sleep(200);
            Assert.Equal(new[] { "tray", "E007C2C33CA9446CBE1CA2B8126770F7", "0,1^1042^S1|host0,host1|9000^user1" },
                File.ReadAllLines(record));
            TestRegistry.Set("AAMAgentType", "");
        }

        [Fact]
        public void ParseSSOResultAndStringToByteArray()
        {
            var dict = Func.ParseSSOResult("{\"code\":\"0\",\"msg\":\"a:b\",\"x\"}");
            Assert.Equal("0", dict["code"]);
            Assert.Equal("a", dict["msg"]);
            Assert.Equal(2, dict.Count);

            Assert.Equal(new byte[] { 0x0A, 0xFF }, Func.StringToByteArray("0aFF"));
            Assert.ThrowsAny<Exception>(() => Func.StringToByteArray("abc"));
        }

        [Fact]
        public void WriteFileAndReadFile()
        {
            string path = Path.Combine(Temp(), "f.txt");
            Assert.Equal("", Func.ReadFile(path));
            Assert.Equal("", Func.WriteFile(path, "one", false));
            Func.WriteFile(path, "two", true);
            Assert.Equal("one" + Environment.NewLine + "two" + Environment.NewLine, Func.ReadFile(path));
            Func.WriteFile(path, "three", false);
            Assert.Equal("three" + Environment.NewLine, Func.ReadFile(path));
        }

        [Fact]
        public void RunProcessWaitsForTheProgramWhenAskedTo()
        {
            string done = Path.Combine(Temp(), "done.txt");
            Assert.True(Func.RunProcess("/bin/sh", "-c \"sleep 1; touch '" + done + "'\"", false, true));
            Assert.True(File.Exists(done));
        }
    }
}
