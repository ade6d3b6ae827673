using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using AMService.Common;
using Xunit;

namespace AMEvtLog.Tests
{
    // The event log is file-backed here: MONO_EVENTLOG_TYPE=local:FOLDER (set by the README's test command).
    [Collection("eventlog")]
    public class ProgramTests
    {
        static void RunMain(params string[] args)
        {
            Type program = typeof(CAAMEvtLogConfig).Assembly.GetType("AMEvtLog.Program");
            program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
        }

        static void ResetConfig()
        {
            CAAMEvtLogConfig.SetEvtLogConfig("AutoPasswordAccessManager", "AutoPasswordAccessManager", 2001);
        }

        [Fact]
        public void AddCreatesSourceAndLogWithOneEntry()
        {
            ResetConfig();
            RunMain("add", "EvtAddTest", "7");
            try
            {
                Assert.True(EventLog.SourceExists("EvtAddTest"));
                Assert.True(EventLog.Exists("EvtAddTest"));
                EventLogEntry entry = new EventLog("EvtAddTest").Entries.Cast<EventLogEntry>().Single();
                Assert.Equal("Created by AMEvtLog", entry.Message);
                Assert.Equal(100, (int)entry.InstanceId);
                Assert.Equal(EventLogEntryType.Information, entry.EntryType);
            }
            finally
            {
                RunMain("del", "EvtAddTest", "7");
            }
        }

        [Fact]
        public void DelRemovesSourceAndLog()
        {
            ResetConfig();
            RunMain("add", "EvtDelTest", "8");
            Assert.True(EventLog.SourceExists("EvtDelTest"));

            RunMain("del", "EvtDelTest", "8");

            Assert.False(EventLog.SourceExists("EvtDelTest"));
            Assert.False(EventLog.Exists("EvtDelTest"));
        }

        [Fact]
        public void FewerThanThreeArgumentsOnlyInstallsTheDefault()
        {
            ResetConfig();
            RunMain("add", "EvtShortTest");

            Assert.False(EventLog.SourceExists("EvtShortTest"));
            Assert.True(EventLog.SourceExists("AutoPasswordAccessManager"));
            Assert.Equal("AutoPasswordAccessManager", CAAMEvtLogConfig.s_evtSource);
            Assert.Equal(2001, CAAMEvtLogConfig.n_evtID);
        }

        [Fact]
        public void EmptyNameOrZeroIdKeepsTheDefault()
        {
            ResetConfig();
            RunMain("bogus", "", "0");
            Assert.Equal("AutoPasswordAccessManager", CAAMEvtLogConfig.s_evtLogName);
            Assert.Equal(2001, CAAMEvtLogConfig.n_evtID);

            RunMain("bogus", "", "55");
            Assert.Equal("AutoPasswordAccessManager", CAAMEvtLogConfig.s_evtLogName);
            Assert.Equal(55, CAAMEvtLogConfig.n_evtID);
        }

        [Fact]
        public void InstallEventLogWithEmptyNameReturnsFalseAndKeepsConfig()
        {
            ResetConfig();
            CAAMEvtLogHelper helper = new CAAMEvtLogHelper();

            Assert.False(helper.InstallEventLog("", "Src", 9));
            Assert.False(helper.InstallEventLog("Log", "", 9));

            Assert.Equal("AutoPasswordAccessManager", CAAMEvtLogConfig.s_evtSource);
            Assert.Equal("AutoPasswordAccessManager", CAAMEvtLogConfig.s_evtLogName);
            Assert.Equal(2001, CAAMEvtLogConfig.n_evtID);
        }
    }
}
