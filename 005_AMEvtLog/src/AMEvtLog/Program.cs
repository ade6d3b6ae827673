/*
 * Command-line tool that registers or removes a Windows event log and its source. With at least
 * three arguments (operator, name, event ID), it first overrides the shared log settings. It then
 * builds the helper, whose constructor registers the source from those settings. "add" installs
 * the log and writes a first entry; "del" removes the log.
 */
using System.ServiceProcess;

namespace AMEvtLog
{
    static class Program
    {

        static void Main(string[] args)
        {
            string strOperator = "";
            string strEvtLogName = "";
            int nEvtId = 0;
            if ( args.Length >=3)
            {
                strOperator = args[0];
                strEvtLogName = args[1];
                // int.Parse throws on a non-numeric third argument, which ends the program. An ID
                // of 0 keeps the configured default.
                nEvtId = int.Parse(args[2]);
                if (strEvtLogName.Length > 0)
                {
                    // One name serves as both the log name and the source name.
                    AMService.Common.CAAMEvtLogConfig.s_evtLogName = strEvtLogName;
                    AMService.Common.CAAMEvtLogConfig.s_evtSource = strEvtLogName;
                }
                if (nEvtId != 0)
                {
                    AMService.Common.CAAMEvtLogConfig.n_evtID = nEvtId;
                }
                    
            }
            // The constructor already registers the source from the current settings, so the
            // overrides above must come before it.
            AMService.Common.CAAMEvtLogHelper cAAMEvtLogHelper = new AMService.Common.CAAMEvtLogHelper();
            if (strOperator == "add")
            {
                cAAMEvtLogHelper.InstallEventLog( AMService.Common.CAAMEvtLogConfig.s_evtLogName,AMService.Common.CAAMEvtLogConfig.s_evtSource,
                    AMService.Common.CAAMEvtLogConfig.n_evtID);
                // 主动的写一次事件日志，确保它在事件查看器可见
                cAAMEvtLogHelper.WriteEventLogEntry3(-1, 100,"Created by AMEvtLog");
            }
            else if (strOperator == "del")
            {
                cAAMEvtLogHelper.UninstallEventLog(AMService.Common.CAAMEvtLogConfig.s_evtLogName, AMService.Common.CAAMEvtLogConfig.s_evtSource);
            }

        }
    }
}
