using System;
using System.ServiceProcess;
using AAMCSLibrary;
using AMService.Utils;

namespace AMService
{
    public partial class Service1 : ServiceBase
    {
        protected override void OnStart(string[] args)
        {
            Func.InitLog("AMService");

            int nSessionId = (int)Session.GetActiveConsoleSessionId();
            Session.Add(nSessionId);
            Func.WriteLog(Func.LV_ERR, "{0} OnStart console session {1}", Func.LogPos("AMService"), nSessionId);
        }

        protected override void OnStop()
        {
            Func.WriteLog(Func.LV_ERR, "{0} OnStop", Func.LogPos("AMService"));
        }

        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            try
            {
                if (changeDescription.Reason == SessionChangeReason.SessionLogon || changeDescription.Reason == SessionChangeReason.SessionUnlock)
                {
                    // 사용자 추가 또는 세션 상태 갱신
                    Session.Get(changeDescription);
                }
                else if (changeDescription.Reason == SessionChangeReason.SessionLogoff)
                {
                    Session.Remove(changeDescription.SessionId);
                }
                Func.WriteLog(Func.LV_ERR, "{0} OnSessionChange {1} session {2}", Func.LogPos("AMService"), changeDescription.Reason, changeDescription.SessionId);
            }
            catch (Exception ex)
            {
                Func.WriteLog(Func.LV_ERR, "{0} OnSessionChange Exception => {1}", Func.LogPos("AMService"), ex.ToString());
            }
            finally
            {
                base.OnSessionChange(changeDescription);
            }
        }

        /// <summary>
        /// Runs the service from a console: start, wait for Enter, stop.
        /// </summary>
        public void TestStartupAndStop(string[] args)
        {
            OnStart(args);
            Console.ReadLine();
            OnStop();
        }
    }
}
