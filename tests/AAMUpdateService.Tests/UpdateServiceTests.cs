using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using AAMCSLibrary;
using AAMCSLibrary.Tests;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AAMUpdateService.Tests
{
    /// <summary>
    /// Mono maps no paths: C:\AutoPasswordAccessManager\X is one file name in the working folder,
    /// next to the folder C:\AutoPasswordAccessManager. The service runs in a scratch folder.
    /// </summary>
    public class UpdateServiceTests
    {
        const string InstDir = @"C:\AutoPasswordAccessManager";
        static readonly string Scratch = Path.Combine(Path.GetTempPath(), "aamupd-" + Guid.NewGuid().ToString("N"));
        static readonly string Record = Path.Combine(Scratch, "launched.txt");

        class TestService : AAMUpdateService
        {
            public void SessionChange(SessionChangeReason reason, int id)
            {
                var ctor = typeof(SessionChangeDescription).GetConstructors(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)[0];
                OnSessionChange((SessionChangeDescription)ctor.Invoke(new object[] { reason, id }));
            }
        }

        static UpdateServiceTests()
        {
            Directory.CreateDirectory(Path.Combine(Scratch, InstDir));
            Directory.SetCurrentDirectory(Scratch);
            Environment.SetEnvironmentVariable("PROGRAMDATA", Path.Combine(Scratch, "pd"));
            string stubBin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/bin"));
            Environment.SetEnvironmentVariable("PATH", stubBin + ":" + Environment.GetEnvironmentVariable("PATH"));
            foreach (string app in new[] { "AAMUpdate.exe", "AAMAgent.exe" })
            {
                string script = Path.Combine(Scratch, InstDir + @"\" + app);
                File.WriteAllText(script, "#!/bin/sh\necho \"$0 $*\" >> \"" + Record + "\"\n");
                Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
            }
        }

        public UpdateServiceTests()
        {
            Directory.SetCurrentDirectory(Scratch);
            File.Delete(Record);
            TestRegistry.Set("AAMAgentType", "");
        }

        static string WaitForLaunch()
        {
            for (int i = 0; i < 100 && !File.Exists(Record); i++)
                Thread.Sleep(100);
            Thread.Sleep(100);
            return File.Exists(Record) ? File.ReadAllText(Record) : "";
        }

        static string[] Handshake()
        {
            using (TcpClient client = new TcpClient("127.0.0.1", 54545))
            {
                NetworkStream stream = client.GetStream();
                byte[] frame = new byte[32];
                Encoding.ASCII.GetBytes("start_update").CopyTo(frame, 0);
                stream.Write(frame, 0, frame.Length);
                string[] replies = { ReadFrame(stream), ReadFrame(stream) };
                // The service closes the connection once it has written the registry, then
                // returns to its working folder.
                while (ReadFrame(stream) != "") { }
                Thread.Sleep(300);
                return replies;
            }
        }

        static string ReadFrame(NetworkStream stream)
        {
            byte[] frame = new byte[32];
            int n = 0;
            while (n < 32)
            {
                int r = stream.Read(frame, n, 32 - n);
                if (r == 0) break;
                n += r;
            }
            return Encoding.ASCII.GetString(frame, 0, n).TrimEnd('\0');
        }

        [Fact]
        public void CheckProcessFollowsLogonErrorCode()
        {
            AAMUpdateService service = new AAMUpdateService();

            TestRegistry.Set("LogonErrorCode", 9500);
            TestRegistry.Set("AMUpdateServiceRun", "0");
            Assert.True(service.CheckProcess());
            Assert.Equal("1", TestRegistry.Raw("AMUpdateServiceRun"));

            TestRegistry.Set("LogonErrorCode", 9400);
            Assert.False(service.CheckProcess());
            Assert.Equal(9100, TestRegistry.Raw("LogonErrorCode"));

            TestRegistry.Set("LogonErrorCode", 9001);
            Assert.True(service.CheckProcess());
            Assert.EndsWith(@"AAMUpdate.exe execute_uninst", WaitForLaunch().Trim());

            // The installed engine already has the setup's version: FinishUpdate.
            string engine = typeof(AAMUpdateService).Assembly.Location;
            string version = FileVersionInfo.GetVersionInfo(engine).FileVersion;
            File.Copy(engine, InstDir + @"\NMSvcEngine.dll", true);
            TestRegistry.Set("LogonErrorCode", 9100);
            TestRegistry.Set("UpdateSetupFile", "AAM_" + version + ".exe");
            Assert.True(service.CheckProcess());
            Assert.Equal(0, TestRegistry.Raw("LogonErrorCode"));
            Assert.Equal(InstDir + @"\AAM_" + version + ".exe", TestRegistry.Raw("DeleteUpdateFile"));
            File.Delete(InstDir + @"\NMSvcEngine.dll");
        }

        [Fact]
        public void NewerSetupStartsAAMUpdateAndTheServerReportsAMissingSetup()
        {
            TestRegistry.Set("LogonErrorCode", 9100);
            TestRegistry.Set("UpdateSetupFile", "AAM_9.9.9.9_missing.exe");
            TestRegistry.Set("INSORUPD", "0");
            RawWrite("INSORUPD", "0");

            Assert.True(new AAMUpdateService().CheckProcess());
            Assert.EndsWith("AAMUpdate.exe update", WaitForLaunch().Trim());

            // A client that leaves without a command leaves no thread busy behind it.
            new TcpClient("127.0.0.1", 54545).Close();
            Thread.Sleep(300);
            TimeSpan cpu = Process.GetCurrentProcess().TotalProcessorTime;
            Thread.Sleep(1000);
            Assert.True((Process.GetCurrentProcess().TotalProcessorTime - cpu).TotalMilliseconds < 500);

            Assert.Equal(new[] { "start_ok", "update_nk" }, Handshake());
            Assert.Equal("1", TestRegistry.Raw("INSORUPD"));
        }

        [Fact]
        public void UpdateServerAppliesARealArchive()
        {
            string src = Path.Combine(Scratch, "pkg");
            Directory.CreateDirectory(src);
            File.WriteAllText(Path.Combine(src, "new.txt"), "v2");
            string archive = Path.Combine(Scratch, InstDir, "AAM_9.9.9.9_setup.7z");
            File.Delete(archive);
            Process.Start("7z", "a -bd \"" + archive + "\" \"" + Path.Combine(src, "new.txt") + "\"").WaitForExit();
            TestRegistry.Set("LogonErrorCode", 9100);
            TestRegistry.Set("UpdateSetupFile", "AAM_9.9.9.9_setup.7z");
            RawWrite("AAMUpdated", "0");

            Assert.True(new AAMUpdateService().CheckProcess());
            Assert.Equal(new[] { "start_ok", "update_ok" }, Handshake());

            Assert.Equal("v2", File.ReadAllText(Path.Combine(Scratch, InstDir, "new.txt")));
            Assert.False(Directory.Exists(Path.Combine(Scratch, InstDir, "update")));
            Assert.Equal("1", TestRegistry.Raw("AAMUpdated"));
        }

        static void RawWrite(string name, string value)
        {
            new ModifyRegistry().Write(name, value, RegistryValueKind.String);
        }

        [Fact]
        public void SessionLogonStartsTheTrayAndBacksUpLogoffRestores()
        {
            string back = Environment.GetEnvironmentVariable("PROGRAMDATA") + @"\AutoPassword Access Manager\back";
            // Every file the folder lists must also stand under its Windows name.
            foreach (string f in Directory.GetFiles(InstDir))
                File.Delete(f);
            File.WriteAllText(Path.Combine(InstDir, "a.txt"), "a");
            File.WriteAllText(InstDir + @"\a.txt", "a");
            TestRegistry.Set("AAMAgentType", "1");
            TestRegistry.Set("UserID", "u1");
            TestService service = new TestService();

            service.SessionChange(SessionChangeReason.SessionLogon, 1);
            Assert.True(File.Exists(back + @"\a.txt"));
            Assert.Contains("AAMAgent.exe tray E007C2C33CA9446CBE1CA2B8126770F7 1^", WaitForLaunch());
            TestRegistry.Set("AAMAgentType", "");

            File.WriteAllText(Path.Combine(back, "b.txt"), "b");
            File.WriteAllText(back + @"\b.txt", "b");
            File.Delete(InstDir + @"\b.txt");
            service.SessionChange(SessionChangeReason.SessionLock, 1);
            Assert.Equal("b", File.ReadAllText(InstDir + @"\b.txt"));
        }

        [Fact]
        public void PeriodicCheckRunsOnePassAtATime()
        {
            string log = string.Format(@"{0}\AutoPassword Access Manager\Log\{1}\UpdateService_{2}.log", Environment.GetEnvironmentVariable("PROGRAMDATA"), DateTime.Today.ToString("yyyyMM"), DateTime.Today.ToString("yyyyMMdd"));
            Func<int> restarts = () => File.Exists(log) ? File.ReadAllText(log).Split(new[] { "Restart AMService" }, StringSplitOptions.None).Length - 1 : 0;
            AAMUpdateService service = new AAMUpdateService();
            TestRegistry.Set("LoginStatus", "1");
            TestRegistry.Set("AutoUpdate", "N");
            TestRegistry.Set("LogonErrorCode", 0);
            // The pass restarts AMService and waits three seconds for it.
            TestRegistry.Set("AMServiceRun", "0");
            for (int i = 0; i <= 60; i++)
                service.OnProcessTimer(null, null);
            int before = restarts();

            Thread first = new Thread(() => service.OnProcessTimer(null, null));
            first.Start();
            Thread.Sleep(500);
            service.OnProcessTimer(null, null);
            first.Join();

            Assert.Equal(before + 1, restarts());
            Assert.Equal("1", TestRegistry.Raw("AMServiceRun"));
        }

        [Fact]
        public void UpdateCheckDownloadsTheAnnouncedSetup()
        {
            AAMUpdateService service = new AAMUpdateService();
            string file = "AAM_3.0.0.0_dl.exe";
            File.Delete(InstDir + @"\" + file);
            TestRegistry.Set("OfflineLogin", 0);
            TestRegistry.Set("DeleteUpdateFile", "");

            using (TestServer srv = new TestServer(200, "setup-bytes"))
            {
                TestRegistry.Set("UpdateCheckResult", srv.Url + file + "," + file + ",Y");
                TestRegistry.Set("AutoUpdate", "N");
                service.UpdateCheck(0);
                Assert.False(File.Exists(InstDir + @"\" + file));

                TestRegistry.Set("AutoUpdate", "Y");
                TestRegistry.Set("OfflineLogin", 1);
                service.UpdateCheck(0);
                Assert.False(File.Exists(InstDir + @"\" + file));

                TestRegistry.Set("OfflineLogin", 0);
                service.UpdateCheck(0);
            }

            Assert.Equal("setup-bytes", File.ReadAllText(InstDir + @"\" + file));
            Assert.Equal(file, TestRegistry.Raw("UpdateSetupFile"));
            Assert.Equal(9400, TestRegistry.Raw("LogonErrorCode"));
        }
    }
}
