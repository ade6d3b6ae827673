/*
 * CAAMEvtLogConfig holds the process-wide log name, source and default event ID. Every helper
 * method reads these values, and InstallEventLog overwrites them. Creating a CAAMEvtLogHelper
 * installs from these values at once. Each writer creates the source when it is missing, then
 * writes with either the configured ID or one passed in. Most failures are caught and dropped, so
 * callers get no error.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Resources;
using System.Runtime.CompilerServices;

namespace AMService.Common
{
    public static class CAAMEvtLogConfig
    {
        public static string s_evtSource = "AutoPasswordAccessManager";
        public static string s_evtLogName = "AutoPasswordAccessManager";
        public static int n_evtID = 2001;

        public static void SetEvtLogConfig(string strSource,string strLogName,int eventID)
        {
            s_evtSource = strSource;
            s_evtLogName = strLogName;
            n_evtID = eventID;
        }
        
    }

    class CAAMEvtLogHelper
    {
        /// <summary>
        /// Registering in the constructor means that creating a helper may create the source, which
        /// can need administrator rights. Any failure is swallowed.
        /// </summary>
        public CAAMEvtLogHelper()
        {
            InstallEventLog(CAAMEvtLogConfig.s_evtLogName, CAAMEvtLogConfig.s_evtSource,CAAMEvtLogConfig.n_evtID);
        }
        //**********************************************************
        public string EvtPos([CallerMemberName] string callername = "",
                        [CallerFilePath] string callerfile = "",
                        [CallerLineNumber] int lineNum = 0)
        {
            // The caller attributes are filled in at the call site, giving for example
            // "Function[Main] - FilePos[...\Program.cs 36]".
            return string.Format("Function[{0}] - FilePos[{1} {2}]", callername, callerfile, lineNum);
        }

        // 安装事件日志----可能需要管理员权限，安装后，需要在设置里面重启服务
        public bool InstallEventLog(string strLogName,string strSourceName,int nEvtId)
        {
            try
            {
                // 确保 事件日志存在 create or get
                if(string.IsNullOrEmpty(strSourceName)||string.IsNullOrEmpty(strLogName))
                {
                    // An empty name returns false and leaves the shared settings unchanged.
                    return false ;
                }
                // The settings are stored before the source check, so later writes use these names
                // even if creating the source fails.
                CAAMEvtLogConfig.s_evtSource = strSourceName;
                CAAMEvtLogConfig.s_evtLogName = strLogName;
                CAAMEvtLogConfig.n_evtID = nEvtId;
                if (!EventLog.SourceExists(CAAMEvtLogConfig.s_evtSource))
                {
                    // CreateEventSource binds the source to the log and creates the log if it does
                    // not exist. Any exception here makes the method return false.
                    EventLog.CreateEventSource(CAAMEvtLogConfig.s_evtSource, CAAMEvtLogConfig.s_evtLogName);
                }
                return true;
            }
            catch (Exception ) { }
            return false;
        }

        public void UninstallEventLog(string strSourceName,string strLogName)
        {
            try
            {
                // This block clears the log's entries, then removes the source, then deletes the
                // log.
                if (!string.IsNullOrEmpty(strSourceName) && EventLog.SourceExists(strSourceName))
                {
                    EventLog eventLog = new EventLog(strLogName);
                    eventLog.Clear();
                    eventLog.Close();
                    EventLog.DeleteEventSource(strSourceName);
                    EventLog.Delete(strLogName);
                }
            }
            catch (Exception ) { }
            // This second delete runs even when the source was missing or the first block threw.
            // If the log is already gone, the exception is swallowed.
            try
            {
                if (!string.IsNullOrEmpty(strLogName))
                {
                    EventLog.Delete(strLogName);
                }
            }
            catch (Exception ) { }
        }

    // note:  Message Text 字符限制：0~32766(IDLE by test)
    // 写入事件查看器...不需要管理员权限，但需要在安装前创建，所以：先以管理员权限运行一次 install
    public void WriteEventLogEntry(string strSource,int logEntryType, string message)
        {
            // -1 means Information. Any other value is cast straight to EventLogEntryType, where 1
            // is Error, 2 is Warning and 4 is Information.
            if (logEntryType == -1)
            {
                logEntryType = (int)EventLogEntryType.Information;
            }
            // An empty or null source falls back to the configured source.
            if (string.IsNullOrEmpty(strSource))
            {
                strSource = CAAMEvtLogConfig.s_evtSource;
            }
            EventLog eventLog = new EventLog();
            if (!EventLog.SourceExists(strSource))
            {
                // A new source is always registered under the configured log name, whatever source
                // was passed.
                EventLog.CreateEventSource(strSource, CAAMEvtLogConfig.s_evtLogName);
            }
            eventLog.Source = strSource;
            eventLog.Log = CAAMEvtLogConfig.s_evtLogName;
            // This uses the configured ID. Write errors, such as text over the length limit,
            // propagate to the caller, unlike in the other two writers; the log is closed first.
            try
            {
                eventLog.WriteEntry(message, (EventLogEntryType)logEntryType, CAAMEvtLogConfig.n_evtID);
            }
            finally
            {
                eventLog.Close();
            }
        }

        // 带错误类型的事件日志
        public void WriteEventLogEntry2(int logEntryType, string strformat, params object[] args)
        {
            try
            {
                if (logEntryType == -1)
                {
                    logEntryType = (int)EventLogEntryType.Information;
                }
                // A format string that does not match args throws FormatException. The outer catch
                // takes it, and nothing is written.
                string strmesg = String.Format(strformat, args);
                EventLog eventLog = new EventLog();
                if (!EventLog.SourceExists(CAAMEvtLogConfig.s_evtSource))
                {
                    EventLog.CreateEventSource(CAAMEvtLogConfig.s_evtSource, CAAMEvtLogConfig.s_evtLogName);
                }
                eventLog.Source = CAAMEvtLogConfig.s_evtSource;
                eventLog.Log = CAAMEvtLogConfig.s_evtLogName;
                try
                {
                    // Write errors are swallowed, so the log is still closed below.
                    eventLog.WriteEntry(strmesg, (EventLogEntryType)logEntryType, CAAMEvtLogConfig.n_evtID);
                }
                catch (ArgumentException ) { }
                catch (InvalidOperationException ) { }
                catch (Win32Exception ) { }

                eventLog.Close();
                eventLog = null;
            }
            catch (Exception ) { }
        }

        // 可以为事件日志带上 自定义的 event ID
        public void WriteEventLogEntry3(int logEntryType,int nEvtID, string strformat, params object[] args)
        {
            try
            {
                if (logEntryType == -1)
                {
                    logEntryType = (int)EventLogEntryType.Information;
                }
                // The formatting and source rules are the same as in WriteEventLogEntry2; only the
                // event ID differs.
                string strmesg = String.Format(strformat, args);
                EventLog eventLog = new EventLog();
                if (!EventLog.SourceExists(CAAMEvtLogConfig.s_evtSource))
                {
                    EventLog.CreateEventSource(CAAMEvtLogConfig.s_evtSource, CAAMEvtLogConfig.s_evtLogName);
                }
                eventLog.Source = CAAMEvtLogConfig.s_evtSource;
                eventLog.Log = CAAMEvtLogConfig.s_evtLogName;
                try
                {
                    // The event ID comes from the caller, for example 100 from Program. WriteEntry
                    // throws ArgumentException for IDs outside 0..65535, and this is swallowed.
                    eventLog.WriteEntry(strmesg, (EventLogEntryType)logEntryType, nEvtID);
                }
                catch (ArgumentException ) { }
                catch (InvalidOperationException ) { }
                catch (Win32Exception ) { }
                eventLog.Close();
                eventLog = null;
            }
            catch (Exception ) { }
        }
    }
}
