using System;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using AAMCSLibrary;
using AAMCSLibrary.Tests;
using AMService.Utils;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AMService.Tests
{
    public class ServiceTests
    {
        class TestService : Service1
        {
            public void Start() { OnStart(null); }
            public void StopService() { OnStop(); }
            public void SessionChange(SessionChangeReason reason, int id)
            {
                ConstructorInfo ctor = typeof(SessionChangeDescription).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance)[0];
                OnSessionChange((SessionChangeDescription)ctor.Invoke(new object[] { reason, id }));
            }
        }

        [Fact]
        public void StartRecordsConsoleUserAndSessionChangesKeepSessionCurrent()
        {
            string pd = Path.Combine(Path.GetTempPath(), "amsvc-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("PROGRAMDATA", pd);
            Session.User.Clear();
            TestRegistry.Set("Account", "alice");
            new ModifyRegistry().Write("ADUSE", 0, RegistryValueKind.DWord);
            TestService service = new TestService();

            service.Start();
            uint console = Session.GetActiveConsoleSessionId();
            Assert.Equal("alice", Session.Get((int)console).UserName);

            service.SessionChange(SessionChangeReason.SessionLogon, 5);
            User user = Session.Get(5);
            Assert.Equal("alice", user.UserName);
            Assert.Equal(System.Net.Dns.GetHostName(), user.UserDomain);
            Assert.True(user.IsLicense);
            Assert.Equal(SessionChangeReason.SessionLogon, Session.GetSessionState(5));

            service.SessionChange(SessionChangeReason.SessionLogoff, 5);
            Assert.Null(Session.Get(5));

            new ModifyRegistry().Write("ADUSE", 1, RegistryValueKind.DWord);
            service.SessionChange(SessionChangeReason.SessionUnlock, 6);
            Assert.False(Session.Get(6).IsLicense);

            TestRegistry.Set("Account", "");
            service.SessionChange(SessionChangeReason.SessionLogon, 7);
            Assert.Null(Session.Get(7));
            service.StopService();

            string log = string.Format(@"{0}\AutoPassword Access Manager\Log\{1}\AMService_{2}.log", pd, DateTime.Today.ToString("yyyyMM"), DateTime.Today.ToString("yyyyMMdd"));
            string text = File.ReadAllText(log);
            Assert.Contains("ADD user username  => null", text);
            Assert.Contains("OnStop", text);
            new ModifyRegistry().Write("ADUSE", 0, RegistryValueKind.DWord);
        }

        [Fact]
        public void FileHashesAreUpperCaseHexAndEmptyForAMissingFile()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "abc");

            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", NMMD5.GetFileHashMD5(path));
            Assert.Equal("8EB208F7E05D987A9B044A8E98C6B087F15A0BFC", RMD160.GetFileHash(path));
            Assert.Equal("", NMMD5.GetFileHashMD5(path + ".missing"));
            Assert.Equal("", RMD160.GetFileHash(path + ".missing"));
        }

        [Fact]
        public void RunProcessWaitsForTheProgramWhenAskedTo()
        {
            string done = Path.GetTempFileName();
            File.Delete(done);
            Assert.True(Func.RunProcess("/bin/sh", "-c \"sleep 1; touch '" + done + "'\"", false, true));
            Assert.True(File.Exists(done));
        }
    }
}
