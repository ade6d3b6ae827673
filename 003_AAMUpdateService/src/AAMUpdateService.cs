/*
 * Runs as a Windows service that watches logon sessions, keeps the agent tray and the AMService
 * service running, and drives a download-then-install update cycle. A session logon or unlock
 * starts two timers: RunAAMTimer relaunches the tray every 3 seconds until a launch succeeds,
 * while _timerCheck ticks every second and, after about a minute of logged-in ticks, runs
 * OnProcessTimer's checks. UpdateCheck downloads a setup file and records a LogonErrorCode value,
 * and CheckProcess acts on that code, either launching AAMUpdate.exe and opening a loopback TCP
 * listener or finishing the update. When a client sends "start_update" on that socket, RunClient
 * stops the services, runs UpdateClient.UpdateAAM, reports the outcome and restarts the services.
 * Files in the install folder are mirrored to a backup folder on logon and copied back on logoff
 * or lock.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Timers;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using System.IO;

using AAMCSLibrary;
using AMService.Utils;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Timer = System.Timers.Timer;

namespace AAMUpdateService
{
    /// <summary>
    /// All state lives in instance fields shared by timer callbacks, listener and client threads
    /// and the service control thread, and the working-directory changes several methods make apply
    /// to the whole process.
    /// </summary>
    public class AAMUpdateService : ServiceBase
    {
        /// <summary>
        /// Severity levels passed as the first argument of Func.WriteLog.
        /// </summary>
        private const int LOG_ERROR = 1;
        private const int LOG_INFO = 4;

        /// <summary>
        /// Values of the LogonErrorCode registry DWORD that CheckProcess dispatches on. UpdateCheck
        /// writes 9400 after a download, and CheckProcess turns 9400 into 9100. It handles 9100 by
        /// updating, 9001 by launching the updater in uninstall mode, and 9500 by only reporting
        /// success; any other value leaves the check timer running.
        /// </summary>
        private const int ERR_INST_UNINSTALL = 9001;
        private const int ERR_INST_UPDATE = 9100;
        private const int ERR_UPDATE_DOWNLOADED = 9400;
        private const int ERR_SERVICE_LOAD = 9500;

        /// <summary>
        /// Ticks once a second after a logon or unlock. OnProcessTimer counts logged-in ticks and
        /// stops this timer once CheckProcess reports its work done.
        /// </summary>
        private Timer _timerCheck = new Timer();
        /// <summary>
        /// Created by RunTcpServer and stopped by RunClient after an update, which also makes the
        /// blocked AcceptTcpClient in RunServer throw and end that thread.
        /// </summary>
        private TcpListener m_listener = null;
        private int m_iServiceCheckCount = 3;
        /// <summary>
        /// Shared by the listener thread and every client thread: true while the TCP server should
        /// run, and it also keeps RunTcpServer from opening a second listener.
        /// </summary>
        private bool m_bRun = false;
        /// <summary>
        /// Fires every 3 seconds, since AutoReset keeps its default of true, until OnRunAAMTimer
        /// launches the tray or finds no agent type configured.
        /// </summary>
        private Timer RunAAMTimer = new Timer(3000);
        /// <summary>
        /// Counts timer ticks seen while LoginStatus is "1"; OnProcessTimer runs its checks once
        /// this passes 60 and then resets it to 0.
        /// </summary>
        private int m_iStartCount = 0;
        /// <summary>
        /// Held by OnProcessTimer during its checks, so that overlapping ticks, which
        /// System.Timers.Timer can raise on different thread-pool threads, do not run the checks
        /// twice at once.
        /// </summary>
        private readonly object m_passLock = new object();

        /// <summary>
        /// CheckProcess calls this with a null class name, so top-level windows are matched by
        /// title alone; a nonzero handle means a match.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        public static extern int FindWindow(string lpClassName, string lpWindowName);


        /// <summary>
        /// Copies each top-level file of the install folder into the backup folder unless a file of
        /// that name is already there, so existing backup files are never refreshed and subfolders
        /// are not copied. Any error ends the copy silently and leaves a partial backup.
        /// </summary>
        private void CheckBackup()
        {
            try
            {
                string sDirPath = Environment.ExpandEnvironmentVariables("%PROGRAMDATA%") + @"\AutoPassword Access Manager\back";
                if (Directory.Exists(sDirPath) == false)
                {
                    Directory.CreateDirectory(sDirPath);
                }

                string source = @"C:\AutoPasswordAccessManager";
                DirectoryInfo sourceInfo = new DirectoryInfo(source);
                foreach (FileInfo fi in sourceInfo.GetFiles())
                {
                    string fullPath = sDirPath + @"\" + fi.Name;
                    if (File.Exists(fullPath) == false)
                    {
                        File.Copy(source + @"\" + fi.Name, fullPath, true);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Reverse of CheckBackup: it recreates the install folder if needed and copies back only
        /// the backup files missing from it, so files that exist but were changed are left as they
        /// are. Errors, including a missing backup folder, are swallowed.
        /// </summary>
        private void RestoreBackup()
        {
            try
            {
                string dest = @"C:\AutoPasswordAccessManager";
                if (Directory.Exists(dest) == false)
                {
                    Directory.CreateDirectory(dest);
                }

                string sDirPath = Environment.ExpandEnvironmentVariables("%PROGRAMDATA%") + @"\AutoPassword Access Manager\back";
                string source = @"C:\AutoPasswordAccessManager";
                DirectoryInfo sourceInfo = new DirectoryInfo(sDirPath);
                foreach (FileInfo fi in sourceInfo.GetFiles())
                {
                    string fullPath = source + @"\" + fi.Name;
                    if (File.Exists(fullPath) == false)
                    {
                        File.Copy(sDirPath + @"\" + fi.Name, fullPath, true);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }

        }

        /// <summary>
        /// Empties the backup folder, so the next CheckBackup on a logon or unlock copies the
        /// current install files instead of keeping the pre-update copies; RunClient calls it just
        /// before updating.
        /// </summary>
        private void RemoveBackup()
        {
            try
            {
                string sDirPath = Environment.ExpandEnvironmentVariables("%PROGRAMDATA%") + @"\AutoPassword Access Manager\back";
                DirectoryInfo sourceInfo = new DirectoryInfo(sDirPath);
                foreach (FileInfo fi in sourceInfo.GetFiles())
                {
                    File.Delete(sDirPath + @"\" + fi.Name);
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }

        }

        public AAMUpdateService()
        {
            // InitializeComponent sets CanHandleSessionChangeEvent, without which OnSessionChange
            // would never be called and neither timer would start.
            InitializeComponent();
            Func.InitLog("UpdateService");

            // Handlers are attached once here; the timers themselves are started only from
            // OnSessionChange and RunClient.
            _timerCheck.Elapsed += new ElapsedEventHandler(OnProcessTimer);
            RunAAMTimer.Elapsed += new ElapsedEventHandler(OnRunAAMTimer);
               
        }

        /// <summary>
        /// Nothing is started here, so the check cycle and the tray launch begin only at the next
        /// session logon or unlock.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            m_iStartCount = 0;
        }

        /// <summary>
        /// With no AAMAgentType in the registry, it only closes any tray and stops retrying.
        /// Otherwise it closes the running tray, waits 100 ms and launches a new one in session 0,
        /// stopping the timer only when that launch succeeds, so a failed launch is retried 3
        /// seconds later.
        /// </summary>
        private void OnRunAAMTimer(object sender, ElapsedEventArgs e)
        {
            ModifyRegistry reg = new ModifyRegistry();

            if (reg.Read("AAMAgentType", "") == "")
            {
                Func.KillAAMAgentTrayByTcp();
                RunAAMTimer.Stop();
            }
            else
            {
                Func.KillAAMAgentTrayByTcp();
                Thread.Sleep(100);
                int nSessionId = 0;
                if (Func.StartAAMAgentTray(@"C:\AutoPasswordAccessManager\", nSessionId))
                {
                    RunAAMTimer.Stop();
                }
            }

            GC.Collect() ;
            GC.WaitForPendingFinalizers();

        }

        protected override void OnStop()
        {
            m_iStartCount = 0;
        }

        /// <summary>
        /// Order matters: the aamupdate folder, which ForceChangeAAMUpdate creates, takes
        /// precedence over every session event and stops this service. Logon and unlock restart
        /// both timers, with the check timer at one second, and refresh the backup. Logoff and lock
        /// reset the tick count, halt the check timer and restore missing files. The finally block
        /// runs the base handler even after the early returns or an exception.
        /// </summary>
        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            try
            {
                if (Directory.Exists(@"C:\AutoPasswordAccessManager\aamupdate"))
                {
                    _timerCheck.Stop();
                    Stop();
                    return;
                }
                else if (changeDescription.Reason == SessionChangeReason.SessionLogon || changeDescription.Reason == SessionChangeReason.SessionUnlock)
                {
                    // Stopping before starting resets the 3-second countdown if the timer is still
                    // running from an earlier event.
                    RunAAMTimer.Stop();
                    RunAAMTimer.Start();

                    _timerCheck.Stop();
                    _timerCheck.Interval = 1000;
                    _timerCheck.Start();

                    CheckBackup();
                }
                else if (changeDescription.Reason == SessionChangeReason.SessionLogoff || changeDescription.Reason == SessionChangeReason.SessionLock)
                {
                    m_iStartCount = 0;
                    _timerCheck.Stop();
                    RestoreBackup();
                }
                return;
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                base.OnSessionChange(changeDescription);
            }
        }

        /// <summary>
        /// Combines the session's user from Session.Get with the UserID registry value, replacing
        /// whatever UserId that call set.
        /// </summary>
        public AMService.Utils.User GetUser(SessionChangeDescription changeDescription)
        {
            AMService.Utils.User user = AMService.Utils.Session.Get(changeDescription);
            ModifyRegistry reg = new ModifyRegistry();
            user.UserId  = reg.Read("UserID","");
            reg = null;

            GC.Collect();
            GC.WaitForPendingFinalizers();

            return user;
        }

        /// <summary>
        /// Checks that AAMUpdate.exe exists before the arguments are appended, because afterwards
        /// the builder holds a command line rather than a path. For args "update", the launched
        /// command is the install-folder AAMUpdate.exe, a space and update. Returns the launcher's
        /// result, or false when the file is missing.
        /// </summary>
        public bool RunAAMUpdate(int sessionid, string args)
        {
            StringBuilder aamUpdateFullName = new StringBuilder();

            aamUpdateFullName.Append(@"C:\AutoPasswordAccessManager\");

            aamUpdateFullName.Append("AAMUpdate.exe");
            if (new FileInfo(aamUpdateFullName.ToString()).Exists == false)
            {
                aamUpdateFullName = null;

                GC.Collect();
                GC.WaitForPendingFinalizers();

                return false;
            }

            aamUpdateFullName.Append(" ");
            aamUpdateFullName.Append(args);

            ApplicationLoader.PROCESS_INFORMATION procInfo;
            bool bResult = ApplicationLoader.StartProcessAndBypassUAC((uint)sessionid, aamUpdateFullName.ToString(), out procInfo, false);

            aamUpdateFullName = null;

            GC.Collect();
            GC.WaitForPendingFinalizers();

            return bResult;
        }

        /// <summary>
        /// Returns true as soon as the file exists, whatever StartProcessAndBypassUAC reports,
        /// unlike RunAAMUpdate and RunAMWorkStation.
        /// </summary>
        private bool RunUnistall(int sessionid)
        {
            Func.WriteLog(LOG_ERROR, "{0} Function Start! args RunUnistall", Func.LogPos());

            string unIstall = @"C:\AutoPasswordAccessManager\UnInstall.exe";
            if (new FileInfo(unIstall).Exists == false)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();

                return false;
            }

            ApplicationLoader.PROCESS_INFORMATION procInfo;
            ApplicationLoader.StartProcessAndBypassUAC((uint)sessionid, unIstall, out procInfo, false);
                       
            GC.Collect();
            GC.WaitForPendingFinalizers();

            return true;
        }

        /// <summary>
        /// Follows the RunAAMUpdate pattern for AMWorkStation.exe: false when the file is missing,
        /// otherwise the launcher's result for the path plus a space and args.
        /// </summary>
        public bool RunAMWorkStation(int sessionid, string args)
        {
            string full      = @"C:\AutoPasswordAccessManager\AMWorkStation.exe";
            if (new FileInfo(full).Exists == false)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();

                return false;
            }

            full += " " + args;

            ApplicationLoader.PROCESS_INFORMATION procInfo;
            bool bResult = ApplicationLoader.StartProcessAndBypassUAC((uint)sessionid, full, out procInfo, false);

            GC.Collect();
            GC.WaitForPendingFinalizers();

            return bResult;
        }

        /// <summary>
        /// Acts only when the AMServiceRun registry value is not "1", and a missing value reads as
        /// "0". It force-kills AMService.exe, asks the service control manager to stop and then
        /// start the service, and sets the value to "1" so later ticks skip the restart until
        /// something clears it.
        /// </summary>
        private void CheckAMServiceRun()
        {
            try
            {
                ModifyRegistry reg = new ModifyRegistry();

                if (reg.Read("AMServiceRun", "0") != "1")
                {
                    Func.WriteLog(LOG_ERROR, "{0} Restart AMService", Func.LogPos());


                    string curdir = @"C:\AutoPasswordAccessManager";
                    string curCd = Directory.GetCurrentDirectory();
                    Directory.SetCurrentDirectory(curdir);
                    CmdProcess("taskkill", " /f /im AMService.exe");
                    CmdProcess("sc", " stop AMService");

                    // CmdProcess does not wait for the commands it starts, so this sleep is the
                    // only gap between the stop request and the start request.
                    System.Threading.Thread.Sleep(3000);
                    CmdProcess("sc", " start AMService");

                    Directory.SetCurrentDirectory(curCd);
                    reg.Write("AMServiceRun", "1", RegistryValueKind.String);
                }

                reg = null;

                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch (Exception ex)
            {
                ex.ToString();
            }

        }

        /// <summary>
        /// Each tick either counts or checks: while LoginStatus is "1" it increments m_iStartCount,
        /// and once the count exceeds 60 the next tick runs the checks instead. At the 1-second
        /// interval with a steady login, that is the 62nd tick, about a minute after logon. The
        /// count then returns to 0, so checks repeat roughly every 62 seconds until CheckProcess
        /// returns true. Ticks while LoginStatus is not "1" neither count nor reset.
        /// </summary>
        public void OnProcessTimer(object sender, ElapsedEventArgs e)
        {
            
            if (m_iStartCount > 60)
            {
                // 앞의 검사가 아직 도는 중이면 이번 틱은 건너뛴다.
                if (Monitor.TryEnter(m_passLock) == false)
                {
                    return;
                }

                try
                {
                    // UpdateCheck runs before CheckProcess, so a download it records as 9400 is
                    // promoted to 9100 in this same pass and acted on in the next one.
                    // CheckAMServiceAgentBackup is the only call here that lets an exception out;
                    // if it throws, the rest are skipped and the count stays above 60, so the next
                    // tick tries again.
                    CheckAMServiceAgentBackup();
                    CheckAMServiceRun();

                    UpdateCheck(0);

                    if (CheckProcess())
                    {
                        // CheckProcess returns true when the updater window is open or its
                        // LogonErrorCode case succeeded; the check timer then stays off until the
                        // next logon or unlock restarts it.
                        _timerCheck.Stop();
                    }

                    m_iStartCount = 0;
                }
                finally
                {
                    Monitor.Exit(m_passLock);
                }
                return;
            }
            else
            {
                ModifyRegistry reg = new ModifyRegistry();

                if (reg.Read("LoginStatus", "0") == "1")
                {
                    ++m_iStartCount;
                }
            }

            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Starts a hidden process and returns at once. Disposing the Process object releases only
        /// the handle, and the started command keeps running. Start failures, such as a missing
        /// executable, are logged and ignored.
        /// </summary>
        private void CmdProcess(string sFile, string args)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();

                startInfo.FileName = sFile;
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                startInfo.ErrorDialog = false;
                startInfo.Arguments = args;

                Process process = System.Diagnostics.Process.Start(startInfo);
                process.Dispose();
            }
            catch (Exception ex)
            {
                Func.WriteLog(LOG_ERROR, "{0} Function Start! args [{1}]", Func.LogPos(), ex.ToString());


            }
        }

        /// <summary>
        /// Opens a listener on the loopback address only, port 54545, and serves it from a new
        /// thread. If the listener fails to start, m_bRun stays true, so later calls return at the
        /// guard without trying again.
        /// </summary>
        private void RunTcpServer()
        {
            if (m_bRun)
            {
                return;
            }

            m_bRun = true;

            try
            {
                m_listener = new TcpListener(IPAddress.Loopback, 54545);

                m_listener.Start();

                Thread th = new Thread(RunServer);
                th.Start();
            }
            catch (Exception ex)
            {
                Func.WriteLog(LOG_ERROR, "{0} Function Start! args [{1}]", Func.LogPos(), ex.ToString());


            }
        }

        /// <summary>
        /// Accepts clients until m_bRun is false and gives each its own thread. RunClient's
        /// m_listener.Stop makes AcceptTcpClient throw, and the empty catch then ends this thread.
        /// </summary>
        private void RunServer()
        {
            try
            {
                while (m_bRun)
                {
                    TcpClient client = m_listener.AcceptTcpClient();

                    Thread threadClient = new Thread(RunClient);
                    threadClient.Start(client);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Uses fixed 32-byte messages: each read fills a zeroed buffer whose trailing NULs are
        /// trimmed before comparing, and each reply is an ASCII word zero-padded to 32 bytes. Only
        /// "start_update" does anything; other messages are ignored and the loop waits for the next
        /// read. That command replies "start_ok", stops the services, runs UpdateAAM, replies
        /// "update_ok" or "update_nk", restarts services and tray timer, then shuts down the whole
        /// server.
        /// </summary>
        private void RunClient(object obj)
        {
            NetworkStream stream = (obj as TcpClient).GetStream();

            byte[] byteReceive = new byte[32];
            byte[] byteSend = new byte[32];
            // Stays all zeros; it is copied over the receive and send buffers to clear them before
            // each use.
            byte[] byteInit = new byte[32];

            for (int i = 0; i < byteInit.Length; i++)
            {
                byteInit[i] = 0;
            }

            try
            {
                while (m_bRun)
                {
                    System.Array.Copy(byteInit, byteReceive, byteInit.Length);


                    // A return of 0 means the peer closed the connection, which the else branch
                    // handles.
                    if (stream.Read(byteReceive, 0, byteReceive.Length) > 0)
                    {
                        if (Encoding.ASCII.GetString(byteReceive).TrimEnd('\0') == "start_update")
                        {
                            string curdir = @"C:\AutoPasswordAccessManager";
                            string curCd = Directory.GetCurrentDirectory();
                            Directory.SetCurrentDirectory(curdir);

                            // The tray relaunch timer is halted first so it cannot start the tray
                            // again while the update runs.
                            RunAAMTimer.Stop();
                            Func.KillAAMAgentTrayByTcp();

                            StopAMService();
                            RemoveBackup();

                            string msg2 = "start_ok";
                            byte[] data = Encoding.ASCII.GetBytes(msg2);

                            System.Array.Copy(byteInit, byteSend, byteInit.Length);
                            // A reply longer than 32 bytes would make this copy throw and end the
                            // connection through the catch below.
                            System.Array.Copy(data, byteSend, data.Length);
                            stream.Write(byteSend, 0, byteSend.Length);

                            
                            // CmdProcess does not wait for the taskkill and sc commands, so this
                            // pause gives them time to act before UpdateAAM runs.
                            Thread.Sleep(3000);


                            if (UpdateClient.UpdateAAM())
                            {
                                msg2 = "update_ok";
                                data = Encoding.ASCII.GetBytes(msg2);
                            }
                            else
                            {
                                msg2 = "update_nk";
                                data = Encoding.ASCII.GetBytes(msg2);
                            }

                            System.Array.Copy(byteInit, byteSend, byteInit.Length);
                            System.Array.Copy(data, byteSend, data.Length);
                            stream.Write(byteSend, 0, byteSend.Length);
                            
                            Thread.Sleep(1000);
                            ModifyRegistry reg = new ModifyRegistry();

                            // Both values are written whether or not the update succeeded, before
                            // the services are started again.
                            reg.Write("INSORUPD", "1", RegistryValueKind.String);
                            reg.Write("AAMUpdated", "1", RegistryValueKind.String);

                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            StartAMService();
                        
                            RunAAMTimer.Start();
                            Thread.Sleep(500);

                            stream.Close();
                            // Setting m_bRun to false and stopping the listener ends RunServer as
                            // well, so one listener serves one update, and CheckProcess must call
                            // RunTcpServer again for another.
                            m_bRun = false;
                            m_listener.Stop();

                            Directory.SetCurrentDirectory(curCd);
                            break;
                        }
                    }
                    else
                    {
                        // 클라이언트가 연결을 끊었다.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.WriteLog(LOG_ERROR, "{0} Function Start! args [{1}]", Func.LogPos(), ex.ToString());


            }
            (obj as TcpClient).Close();
        }

        /// <summary>
        /// Force-kills the agent, SSO agent and AMService processes, asks the service control
        /// manager to stop both services, and sets ForceRestartService to DWORD 1; the commands are
        /// started without waiting for them to finish.
        /// </summary>
        private void StopAMService()
        {
            Func.KillProcessAll("PathEd");
            Func.KillProcessAll("AMServiceAgent");
            CmdProcess("taskkill", " /f /im AMSSOAgent.exe");
            CmdProcess("sc", " stop AMSSOAgent");
            CmdProcess("taskkill", " /f /im AMService.exe");
            CmdProcess("sc", " stop AMService");
            CmdProcess("taskkill", " /f /im AMServiceAgent.exe");
            ModifyRegistry reg = new ModifyRegistry();
            reg.Write("ForceRestartService", 1, RegistryValueKind.DWord);

            GC.Collect();
            GC.WaitForPendingFinalizers();

        }
        /// <summary>
        /// Only the two services are started; the AMServiceAgent processes killed in StopAMService
        /// are not relaunched here.
        /// </summary>
        private void StartAMService()
        {
            CmdProcess("sc", " start AMSSOAgent");
            CmdProcess("sc", " start AMService");
            
        }

        /// <summary>
        /// Returns true when nothing more is needed from the check timer. An open window titled
        /// "AAMUpdate" short-circuits everything, including the AMUpdateServiceRun write. Otherwise
        /// the LogonErrorCode value, 0 when missing, selects the action, and unlisted codes and
        /// 9400 return false so checking goes on.
        /// </summary>
        public bool CheckProcess()
        {
            bool bResult = false;

            try
            {
                if (FindWindow(null, "AAMUpdate") > 0)
                {
                    return true;
                }

                ModifyRegistry reg = new ModifyRegistry();
                reg.Write("AMUpdateServiceRun", "1", RegistryValueKind.String);

                int iCode = reg.DwordRead("LogonErrorCode", 0);

                switch (iCode)
                {
                    case ERR_SERVICE_LOAD:
                        bResult = true;
                        break;
                    case ERR_INST_UPDATE:
                        string strUpdateVersion = "";
                        string strSetupVersion = "";
                        string strSetupFile = "";

                        try
                        {
                            // UpdateSetupFile holds the setup file name saved by UpdateCheck. The
                            // 7 characters after its first 4 are taken as the version and compared
                            // with NMSvcEngine.dll's version string, so the name needs at least 11
                            // characters. If anything here throws, the empty catch leaves
                            // strUpdateVersion empty, which differs from any non-empty
                            // strSetupVersion and so leads to the update path.
                            strSetupVersion = reg.Read("UpdateSetupFile", "");
                            strSetupFile = @"C:\AutoPasswordAccessManager\" + strSetupVersion;
                            strSetupVersion = strSetupVersion.Substring(4, 7);
                            strUpdateVersion = Func.GetVersion(@"C:\AutoPasswordAccessManager\NMSvcEngine.dll");

                            string strUpdateVersionInfo = @"C:\AutoPasswordAccessManager\UpdateVersion.txt";
                            if (File.Exists(strUpdateVersionInfo))
                            {
                                File.Delete(strUpdateVersionInfo);
                            }
                        }
                        catch (Exception)
                        {

                        }

                        // When the versions differ, AAMUpdate.exe is launched with "update" in
                        // session 0 and the loopback listener that receives start_update is
                        // opened; if the launch fails, the result stays false and the next check
                        // cycle tries again. Equal versions lead to UpdateClient.FinishUpdate
                        // instead.
                        if (strUpdateVersion != strSetupVersion)
                        {
                            if (RunAAMUpdate(0, "update") == true)
                            {
                                RunTcpServer();
                                bResult = true;
                            }
                        }
                        else
                        {
                            UpdateClient.FinishUpdate(strSetupFile, strUpdateVersion);

                            bResult = true;
                        }

                        break;

                    case ERR_INST_UNINSTALL:
                        if (RunAAMUpdate(0, "execute_uninst") == true)
                        {
                            bResult = true;
                        }
                        break;
                    case ERR_UPDATE_DOWNLOADED:
                        // Promotes a finished download to the install state and returns false, so
                        // the update itself starts on the following check cycle.
                        reg.Write("LogonErrorCode", ERR_INST_UPDATE, RegistryValueKind.DWord);
                        break;
                }

                reg = null;

                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch(Exception e)
            {
                e.ToString() ;
            }
            return bResult;
        }

        /// <summary>
        /// Runs its steps in order, and each can end the call: pending-file deletion, offline
        /// login, the AutoUpdate flag, the UpdateCheckResult value and the force flag. At most it
        /// downloads a setup file and records it for CheckProcess. Failures are logged and
        /// swallowed.
        /// </summary>
        public void UpdateCheck(int sessionid)
        {
            try
            {                
                ModifyRegistry reg = new ModifyRegistry();
                char[] arraySplit = { ',' };

                bool _isOfflineLogin = reg.DwordRead("OfflineLogin", 0) == 1;                
                string deleteUpdateFile = reg.Read("DeleteUpdateFile", "");
                // The stored path is cleared only after a successful delete; if the file is
                // already gone, the value stays and is checked again next time.
                if (string.IsNullOrEmpty(deleteUpdateFile) == false)
                {
                    try
                    {
                        if (File.Exists(deleteUpdateFile))
                        {
                            File.Delete(deleteUpdateFile);

                            reg.Write("DeleteUpdateFile", "", RegistryValueKind.String);
                        }
                    }
                    catch (IOException ei)
                    {
                        Trace.WriteLine(string.Format("UpdateFileCheck() File delete error {0}", ei.ToString()));
                        Func.WriteLog(LOG_ERROR, "{0} File delete error {1} !", Func.LogPos(), ei.ToString());
                    }
                }

                if (_isOfflineLogin)
                {
                    Func.WriteLog(LOG_INFO, "{0} Function End ! _isOfflineLogin == true", Func.LogPos());
                    return;
                }

                // A missing AutoUpdate value reads as "N", so downloads happen only when it is set
                // to something other than "n" or "N".
                string _isUseAutoUpdate = reg.Read("AutoUpdate", "N");
                if (string.Compare("N", _isUseAutoUpdate, true) == 0)
                {
                    return;
                }

                string updateCheckResult = reg.Read("UpdateCheckResult", "");
                if (string.IsNullOrEmpty(updateCheckResult))
                {
                    Func.WriteLog(LOG_INFO, "{0} Function End ! string.IsNullOrEmpty(updateCheckResult) == true", Func.LogPos());

                    reg = null;

                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    return;
                }

                // UpdateCheckResult is read as download URL, file name and force flag separated by
                // commas, as in "url,file.exe,Y". Fewer than three fields end the call, and extra
                // fields are ignored. Only an exact "N" in the third field skips the download; any
                // other value proceeds.
                string[] result = updateCheckResult.Split(arraySplit);
                if (result.Length < 3)
                {
                    reg = null;

                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    return;
                }

                string downLoadPath = result[0];
                string downFile = result[1];
                string isForceUpdate = result[2];

                if (isForceUpdate == "N")
                {
                    return;
                }

                string setupFileName = @"C:\AutoPasswordAccessManager\" + downFile;
                bool fileExist = false;

                // A setup file already in the install folder counts as downloaded, so nothing is
                // fetched or recorded again.
                if (File.Exists(setupFileName))
                {
                    fileExist = true;
                }
                if (fileExist == false)
                {
                    using (WebClient _downLoad = new WebClient())
                    {
                        try
                        {
                            Func.WriteLog(LOG_INFO, "{0} Started to download AAM", Func.LogPos());
                            string programData = Environment.ExpandEnvironmentVariables("%PROGRAMDATA%");
                            StringBuilder tempFile = new StringBuilder();
                            tempFile.Append(programData);
                            tempFile.Append(@"\AutoPassword Access Manager\");
                            tempFile.Append(downFile);
                            // The file is downloaded to the ProgramData folder and copied
                            // afterwards, so a failed download throws into the outer catch and
                            // leaves nothing in the install folder.
                            _downLoad.DownloadFile(downLoadPath, tempFile.ToString());

                            try
                            {
                                File.Copy(tempFile.ToString(), setupFileName, true);
                                File.Delete(tempFile.ToString());

                                if (isForceUpdate == "N")
                                {
                                    ForceChangeAAMUpdate(downFile);
                                }
                                else
                                {
                                    // Recording the file name and code 9400 is what hands the file
                                    // over to CheckProcess; if the copy above throws an
                                    // IOException, neither value is written.
                                    reg.Write("UpdateSetupFile", downFile, RegistryValueKind.String);
                                    reg.Write("LogonErrorCode", ERR_UPDATE_DOWNLOADED, RegistryValueKind.DWord);
                                }
                                Func.WriteLog(LOG_INFO, "{0} Finished to download AAM", Func.LogPos());
                            }
                            catch (IOException)
                            {
                                Func.WriteLog(LOG_ERROR, "{0} UpdateFileCheck() Fail !", Func.LogPos());
                            }

                            tempFile = null;
                        }
                        catch (Exception ed)
                        {
                            Trace.WriteLine(string.Format("[AMService log] UpdateFileCheck() {0}", ed.ToString()));
                            Func.WriteLog(LOG_ERROR, "{0} UpdateFileCheck() Fail !", Func.LogPos());
                        }
                    }
                }

                reg = null;

                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch (Exception ex)
            {
                Func.WriteLog(LOG_ERROR, "{0} UpdateCheck Exception => {1}", Func.LogPos(), ex.ToString());
            }
        }
        private int GetAAMUpdateVersion()
        {
            try
            {
                string strFileVersion = Func.GetVersion(@"C:\AutoPasswordAccessManager\AAMUpdate.exe");

                strFileVersion = strFileVersion.Replace(".", "");

                return (int.Parse(strFileVersion));
            }
            catch (Exception ex)
            {
                ex.ToString();
            }

            return (-1);
        }

        private void ForceChangeAAMUpdate(string sSetupFile)
        {
            try
            {
                string destDir = @"C:\AutoPasswordAccessManager";
                string curdir = Directory.GetCurrentDirectory();
                Directory.SetCurrentDirectory(destDir);
                ExtractSetup(destDir, sSetupFile);

                string sourceDir = destDir + @"\update";

                string destAAMUpdate = destDir + @"\aamupdate";
                if (Directory.Exists(destAAMUpdate))
                {
                    Func.DeleteDirectory(destAAMUpdate);
                }

                Directory.CreateDirectory(destAAMUpdate);

                string sourceFile = sourceDir + @"\AAMUpdate.exe";
                string destFile = destAAMUpdate + @"\AAMUpdate.exe";
                // Each of the three files is copied only if the archive contained it, and a
                // missing one is skipped without error.
                if (File.Exists(sourceFile))
                {
                    if (File.Exists(destFile))
                    {
                        File.Delete(destFile);
                    }
                    File.Copy(sourceFile, destFile, true);
                }

                string sourceFileConfig = sourceDir + @"\AAMUpdate.exe.config";
                string destFileConfig = destAAMUpdate + @"\AAMUpdate.exe.config";
                if (File.Exists(sourceFileConfig))
                {
                    if (File.Exists(destFileConfig))
                    {
                        File.Delete(destFileConfig);
                    }
                    File.Copy(sourceFileConfig, destFileConfig, true);
                }

                string sourceFileUpdateService = sourceDir + @"\AAMUpdateService.exe";
                string destFileUpdateService = destAAMUpdate + @"\AAMUpdateService.exe";
                if (File.Exists(sourceFileUpdateService))
                {
                    if (File.Exists(destFileUpdateService))
                    {
                        File.Delete(destFileUpdateService);
                    }
                    File.Copy(sourceFileUpdateService, destFileUpdateService, true);
                }

                Func.DeleteDirectory(sourceDir);

                if (File.Exists(sSetupFile))
                {
                    File.Delete(sSetupFile);
                }

                Directory.SetCurrentDirectory(curdir);
            }
            catch (Exception ex)
            {
                Func.WriteLog(LOG_ERROR, "{0} ForceChangeAAMUpdate Exception => {1}", Func.LogPos(), ex.ToString());
            }

        }

        /// <summary>
        /// Relies on the current directory, since the update folder, 7z.exe and sSetupFile are all
        /// resolved against it. The 7z e command extracts every file without its folder structure
        /// into update, and -y answers yes to prompts. Returns true whenever no exception is
        /// thrown, whatever the exit code.
        /// </summary>
        internal static bool ExtractSetup(string sBaseDir, string sSetupFile)
        {
            try
            {
                string destDir = "update";
                if (Directory.Exists(destDir))
                {
                    Func.DeleteDirectory(destDir);
                }
                Directory.CreateDirectory(destDir);

                var processInfo = new ProcessStartInfo();

                processInfo.FileName = "7z.exe";
                processInfo.Arguments = "e \"" + sSetupFile + "\" -y -o" + destDir;
                processInfo.WindowStyle = ProcessWindowStyle.Hidden;

                var process = Process.Start(processInfo);
                process.WaitForExit();
                int nResult = process.ExitCode;
                process.Dispose();
            }
            catch (Exception ex)
            {
                ex.ToString();
                return false;
            }

            return true;
        }

        private void CheckAMServiceAgentBackup()
        {
            string strFilePath = @"C:\AutoPasswordAccessManager\AMServiceAgent.exe";

            Version verAMServiceAgentExe = null;
            if (File.Exists(strFilePath))
            {
                string strFileVersion = Func.GetVersion(@"C:\AutoPasswordAccessManager\AMServiceAgent.exe");

                verAMServiceAgentExe = new Version(strFileVersion);
            }

            string strFilePathProgramData = @"c:\ProgramData\AutoPassword Access Manager\AMServiceAgent.exe";

            Version verAMServiceAgentProgramData = null;
            if (File.Exists(strFilePathProgramData))
            {
                string strFileVersion = Func.GetVersion(@"c:\ProgramData\AutoPassword Access Manager\AMServiceAgent.exe");
                verAMServiceAgentProgramData = new Version(strFileVersion);
            }

            if (verAMServiceAgentExe != null && verAMServiceAgentProgramData != null)
            {
                if (verAMServiceAgentExe < verAMServiceAgentProgramData)
                {
                    Func.KillProcessAll("AMServiceAgent");

                    try
                    {
                        if (File.Exists(strFilePath))
                        {
                            File.Delete(strFilePath);
                        }
                        File.Copy(strFilePathProgramData, strFilePath, true);
                    }
                    catch (Exception)
                    {

                    }
                }
            }

        }


        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.CanHandleSessionChangeEvent = true;
            this.ServiceName = "AAMUpdsteService";
            
            
        }
        #endregion
    }

    /// <summary>
    /// Outside the service control manager, such as from a console, it runs one CheckProcess pass
    /// and exits; otherwise it hosts the service.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Main Method
        /// </summary>
        static void Main()
        {
            if (Environment.UserInteractive)
            {
                AAMUpdateService service = new AAMUpdateService();
                service.CheckProcess();
            }
            else
            {
                ServiceBase.Run(new ServiceBase[] { new AAMUpdateService() });
            }
        }
    }    
        
}
