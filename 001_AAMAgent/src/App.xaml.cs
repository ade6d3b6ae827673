/*
 * Runs a single-instance WPF tray agent that starts only when the second argument matches a fixed
 * token, and then acts on the mode named in the first argument. In "tray" mode a caret-separated
 * third argument gives the agent type, language, push server info and user ID. The agent type
 * decides which tray menu items appear: the fingerprint window, the last approval request, or
 * both. It also decides whether push connections start. Init registers OnAppDelegate for shared
 * code, builds the tray icon and a loopback TcpServer, and then connects up to two push clients
 * that a 10-second timer re-checks. Approval pushes open a message window and are saved to a file
 * that the tray menu reads back, and ExitApp tears all of this down on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Drawing;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AAMAgent.Windows;
using AAMCSLibrary;
using System.Timers;
using static AAMAgent.Common;
using System.Windows.Forms;
using System.IO;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Security.Principal;
using Application = System.Windows.Application;

namespace AAMAgent
{
    /// <summary>
    /// App.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class App : Application
    {
        // 마지막에 점검받은 암호 레지스트리
        private const string APPROVER_TEMPPASSWORD_LAST_REGI_KEY = "ApproverTempPasswordLast";            

        #region Mutex

        private NotifyIcon _noti;
        /// <summary>
        /// Named mutex shared across processes; StartInstance acquires it and KillInstance releases
        /// and closes it.
        /// </summary>
        private static System.Threading.Mutex _instanceMutex;
        /// <summary>
        /// Set by agent type "1"; it turns on the approver menu item, the temp-info file path and
        /// the push connections.
        /// </summary>
        private bool m_bApproverTempPassword = false;
        /// <summary>
        /// Set by agent type "0"; it adds the fingerprint menu item.
        /// </summary>
        private bool m_bFingerPrint = false;
        private bool m_bRequestApprovalUANTA = false;
        private AAMAgent.Windows.WebMessageWin m_WebMessageWin;
        private AAMAgent.Windows.MessageWin m_MessageWin;

        // 지문을 등록하고 
        private AAMAgent.Windows.LogonProcessWin m_LogonProcessWin;
        
        /// <summary>
        /// Name of the single-instance mutex; without a "Global\" prefix Windows scopes it to the
        /// current session.
        /// </summary>
        static string MyApplicationKey
        {
            get
            {
                return "{1D8CF5F6-20DE-45EB-9D0D-58AF7D0D1CDF}";
            }
        }

        /// <summary>
        /// Returns false when this process owns the mutex and true when another process holds it,
        /// so OnStartup continues only on false.
        /// </summary>
        public static bool StartInstance()
        {
            _instanceMutex = new System.Threading.Mutex(true, MyApplicationKey);

            bool ret = false;
            try
            {
                // A zero-timeout wait never blocks. It succeeds when this thread owns the mutex,
                // including re-entry after creating it as owner, and fails at once if another
                // instance holds it. The result is then inverted into ret.
                ret = (_instanceMutex.WaitOne(TimeSpan.Zero, true)) == false ? true : false;
            }
            catch (System.Threading.AbandonedMutexException exMute)
            {
                // The wait has just acquired an abandoned mutex. It is kept, and returning false
                // lets startup continue as the first instance.
                ret = false;
            }
            catch (Exception ex)
            {
                // On any other failure the handle is closed and false is returned, so startup
                // proceeds as the first instance.
                _instanceMutex.Close();
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Mutex 해제
        /// </summary>
        public static void KillInstance(int code = 0)
        { 
            // Mutex 만들어지지 않은 경우
            if (_instanceMutex == null)
            {
                return;
            }

            // 프로그램 강제 종료시 해제하지 않는다.
            if (code == 0)
            {
                // Only code 0 releases ownership; a release error, such as the calling thread not
                // owning the mutex, is swallowed so Close still runs.
                try
                {
                    _instanceMutex.ReleaseMutex();
                }
                catch (System.Exception ex)
                {

                }
            }

            // The handle is closed for every code; with a non-zero code it is closed while still
            // owned.
            _instanceMutex.Close();
            return;

        }

        #endregion

        /// <summary>
        /// Reconnect timer for the push clients; only StartPush starts it and ExitApp stops it.
        /// </summary>
        private System.Timers.Timer m_timerPushCheck = new System.Timers.Timer();

        /// <summary>
        /// Push hosts taken from msPushServerInfo; an empty value makes StartPush and
        /// OnTimerPushCheck skip that slot.
        /// </summary>
        private string m_sPushIP0 = "";
        private string m_sPushIP1 = "";

        /// <summary>
        /// Set in SetNoti only when the approver flag is on; OnPushRecv writes this file and the
        /// tray item reads it.
        /// </summary>
        private string m_sTempPasswordFilePath = "";

        /// <summary>
        /// Loopback listener created in SetNoti; ExitApp stops it and clears the reference.
        /// </summary>
        private AAMCSLibrary.TcpServer mTcpServer;

        /// <summary>
        /// These four are filled only from the "tray" argument. Otherwise msAAMAgentType stays
        /// empty, which makes OnStartup shut down.
        /// </summary>
        private string msLang = "";
        private string msAAMAgentType = "";
        private string msPushServerInfo = "";
        private string msUserID = "";

        /// <summary>
        /// Recreated on each TcpDele call to delay ExitApp by 100 ms.
        /// </summary>
        private System.Timers.Timer mStopTimer;

        /// <summary>
        /// Validates the arguments and dispatches on args[0], then runs the instance check and
        /// Init. Modes that return early never take the mutex.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            AAMCSLibrary.Func.InitLog("AAMAgent");

            // 파라미터 시작
            if (e.Args.Length > 0)
            {
                // Once any argument is given, a second one equal to a fixed token is required;
                // otherwise the process exits with code 1.
                if(e.Args.Length < 2)
                {
                    Application.Current.Shutdown(1);
                    return;
                }
                if(e.Args[1].Trim() != "E007C2C33CA9446CBE1CA2B8126770F7")
                {
                    Application.Current.Shutdown(1);
                    return;
                }

                string sArg = e.Args[0].Trim();

                // This mode only initialises Common and sets flags before returning: no instance
                // check, tray icon, TCP server or push.
                if (sArg == "RequestAuthApproval_UANTA")
                {
                    Common.Init(msLang);
                    Common.g_bCommandExecute = true;
                    m_bRequestApprovalUANTA = true; // 사용자 등록을 로컬에서해서 승인을 보낸다.
                    return;
                }

                // 타스트레이에서 받을 필요없다.
                else if (sArg == "fingerprint_regi" || sArg == "fingerprint_dele")
                {
                    // "regi" marks the fingerprint as not registered and "dele" marks it as
                    // registered, before Common.Init runs.
                    if (sArg == "fingerprint_regi")
                    {
                        Common.g_bFingerprintRegisterd = false;
                    }
                    else
                    {
                        Common.g_bFingerprintRegisterd = true;
                    }
                   
                    Common.Init(msLang);
                    Common.g_bCommandExecute = true;
                   
                    if (AAMCSLibrary.Func.FindWindow("AAMAgent_FingerPrintWin") > 0)
                    {
                        // 다른 프로세스가 이미 지문 창을 띄웠으니 이 프로세스는 끝낸다.
                        Application.Current.Shutdown(1);
                    }
                    else
                    {
                        // Unlike the tray menu's call, this passes an extra true argument.
                        m_LogonProcessWin = new Windows.LogonProcessWin(ProcessID.FINGERPRINT, 500, 350, true);
                        m_LogonProcessWin.Show();
                    }
                    return;
                }
                if (sArg == "tray")
                {
                    // Expects fields such as "0,1^lang^pushinfo^user". With fewer than four fields
                    // nothing is assigned, and startup later exits.
                    string[] sInput = e.Args[2].Trim().Split('^');
                    if (sInput.Length > 3)
                    {
                        this.msAAMAgentType = sInput[0].Trim();
                        this.msLang = sInput[1].Trim();
                        this.msPushServerInfo = sInput[2].Trim();
                        this.msUserID = sInput[3].Trim();
                    }
                }
                else if (sArg != "msg")
                {
                    // "test" shows a WebMessageWin with fixed sample values and never takes the
                    // mutex. "msg" passes through unparsed, so its empty agent type later causes a
                    // shutdown, and any other mode exits with code 1.
                    if (sArg == "test")
                    {
                        List<string> sInput = new List<string>();
                        sInput.Add("title");
                        sInput.Add("msg dddddd");
                        sInput.Add("https://www.naver.com");
                        sInput.Add("20250801");

                        m_WebMessageWin = new AAMAgent.Windows.WebMessageWin(sInput);
                        m_WebMessageWin.Show();
                        return;
                    }

                    Application.Current.Shutdown(1);
                    return;
                }
            }

            // 멀티 인스턴스 체크
            if (StartInstance() == false)
            {
                // Reached when this process owns the mutex. An empty agent type (no arguments,
                // "msg", or a short tray field list) ends the process.
                if (this.msAAMAgentType != "")
                {
                    // For example, "0,1" sets both flags. "2" and unknown values set nothing, and
                    // Init then shows an icon without a menu.
                    string[] sagents = this.msAAMAgentType.Split(',');

                    for (int i = 0; i < sagents.Length; i++)
                    {
                        if(sagents[i].Trim() == "0")
                        {
                            this.m_bFingerPrint = true;
                        }
                        else if(sagents[i].Trim() == "1")
                        {
                            this.m_bApproverTempPassword = true; 
                        }
                        else if (sagents[i].Trim() == "2")
                        {
                            // wakeOnlan
                        }
                    }
                    Init();
                }
                else Application.Current.Shutdown(1);
            }
            else
            {
                // Another instance holds the mutex, so this process exits with code 1.
                Application.Current.Shutdown(1);
            }

           
        }

        /// <summary>
        /// Reached through Common.g_AppDelegate. Type 100 shows or maximizes the web message window
        /// with obj as its input list, type 200 exits, and other types do nothing.
        /// </summary>
        void OnAppDelegate(int iType, object obj)
        {
            try
            {
                if (iType == 100)
                {
                    // An existing window found by that name is only maximized; the ?. skips the
                    // call when this process holds no reference to it.
                    if(AAMCSLibrary.Func.FindWindow("AAMAgent_WebMessagWin") > 0)
                    {
                        // webview는 페이지 이동이 없다.
                        m_WebMessageWin?.Maximize();
                    }
                    else
                    {
                        m_WebMessageWin = new AAMAgent.Windows.WebMessageWin(obj as List<string>);
                        m_WebMessageWin.Show();
                    }
                }
                else if (iType == 200)
                {
                    this.ExitApp(); 
                }
            }
            catch(Exception ex)
            {
                string sEx = ex.ToString();
                Func.WriteLog(LOG_ERROR, "{0} OnAppDelegate {1}", Func.LogPos("aamagent","OnAppDelegate"), sEx);
            }
        }

        /// <summary>
        /// SetNoti must run before StartPush because it sets m_sTempPasswordFilePath, which
        /// OnPushRecv writes to.
        /// </summary>
        private void Init()
        {
            Common.g_AppDelegate = new AppDelegate(OnAppDelegate);
             
            // 사용자 정보 받는부분
            Common.Init(this.msLang);
            SetNoti();

            if (this.m_bApproverTempPassword == true)
            {
                // 푸시 시작
                StartPush();
            }
        }

        public void ExitApp()
        {
            // Invoke runs the teardown on the UI thread and blocks until it finishes, so callers
            // on timer threads can use this method.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Stopping the timer first keeps OnTimerPushCheck from reconnecting while the
                // clients are disconnected.
                this.m_timerPushCheck.Stop();

                if (Common.g_push0.IsConnected())
                {
                    Common.g_push0.Disconnect(); 
                }

                if (Common.g_push1.IsConnected())
                {
                    Common.g_push1.Disconnect();
                }

                if (_noti != null)
                {
                    // Hiding the icon before Dispose removes it from the tray instead of leaving a
                    // stale icon behind.
                    _noti.Visible = false;
                    _noti.Dispose();
                }

                if (mTcpServer != null)
                {
                    this.mTcpServer.StopServer();
                    mTcpServer = null;
                }

                System.Windows.Application.Current.Shutdown();
            });
        }

        /// <summary>
        /// TcpServer callback that ignores obj. Every call returns "n|" and arms a 100 ms timer
        /// that runs ExitApp, so this method returns before shutdown begins.
        /// </summary>
        private string TcpDele(object obj)
        {
            // 응답을 보낸다.
            // 약간 쉬고 종료
            mStopTimer = new System.Timers.Timer();
            mStopTimer.Interval = 100;
            mStopTimer.Elapsed += OnStopTimer;
            mStopTimer.Start();

            return "n|";
        }

        public void OnStopTimer(object sender, ElapsedEventArgs e)
        {
            // A System.Timers.Timer repeats by default; stopping it first keeps ExitApp to one
            // call per timer.
            mStopTimer.Stop();
            this.ExitApp();
        }

        // 지문, 승인 암호 Task Tray
        private void SetNoti()
        {
            AAMCSLibrary.Func.WriteLog(LOG_INFO, "{0} noti started", Func.LogPos("aamagent","SetNoti"));

            mTcpServer = new AAMCSLibrary.TcpServer(TcpDele, 8);
            mTcpServer.StartServer("127.0.0.1", 45454);

            try
            {
                _noti = new System.Windows.Forms.NotifyIcon();
                System.IO.Stream stream = null;

                string sVer = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                // The icon comes from an embedded pack resource, and the tooltip text shows the
                // executing assembly's version.
                stream = System.Windows.Application.GetResourceStream(new System.Uri("pack://application:,,,/AAMAgent;component/Resource/Icon/aam.ico")).Stream;
            
                _noti.Text = "AAM Agent(" + sVer + ")";

                _noti.Icon = new System.Drawing.Icon(stream);
                _noti.Visible = true;

                ContextMenuStrip menuStrip = new ContextMenuStrip();

                if (this.m_bApproverTempPassword)
                {
                    string sAllUsersPath = System.Environment.ExpandEnvironmentVariables("%PROGRAMDATA%");
                    // Lives under ProgramData, so the same file is used for every user on the
                    // machine.
                    this.m_sTempPasswordFilePath = sAllUsersPath + "\\AutoPassword Access Manager\\Data\\LastTempInfo.dat";

                    ToolStripMenuItem subTempPassword = new ToolStripMenuItem();
                    subTempPassword.Text = Common.g_sm.p_sApproverWebpage;
                    subTempPassword.ToolTipText = "";
                    subTempPassword.Click += (sender, e) =>
                    {
                        try
                        {
                            if (AAMCSLibrary.Func.FindWindow("AAMAgent_WebMessagWin") > 0)
                            {
                                m_WebMessageWin.Maximize();
                            }
                            else
                            {
                                // The file holds "text^url^time" written by OnPushRecv, which
                                // becomes the title plus three fields. An empty file shows a
                                // notice, and a single field shows nothing.
                                string nowText = AAMCSLibrary.Func.ReadFile(this.m_sTempPasswordFilePath);

                                List<string> sInput = new List<string>();
                                if (nowText != "")
                                {
                                    string[] narray = nowText.Split('^');
                                    if (narray.Length > 1)
                                    {
                                        sInput.Add(Common.g_sm.p_sApproverTempPassTitle);
                                        sInput.Add(narray[0].Trim());
                                        sInput.Add(narray[1].Trim());
                                        sInput.Add(narray[2].Trim());

                                        m_WebMessageWin = new AAMAgent.Windows.WebMessageWin(sInput);
                                        m_WebMessageWin.Show();
                                    }
                                }
                                else
                                {
                                    Common.ShowMessageBox(500, 350, Common.g_sm.p_sNoLastTempPasswordInfo, true);
                                }
                                
                            }
                        }
                        catch(Exception ex)
                        {
                            string sEx = ex.ToString();
                            AAMCSLibrary.Func.WriteLog(LOG_ERROR, "{0} call webview {1}", Func.LogPos("aamagent", "SetNoti"), sEx);
                        }
                        
                    };
                    menuStrip.Items.Add(subTempPassword);
                }
            
                if (this.m_bFingerPrint)
                {
                    // A separator goes in only when the approver item is already present.
                    if (menuStrip.Items.Count > 0)
                    {
                        menuStrip.Items.Add(new ToolStripSeparator());
                    }

                    ToolStripMenuItem subFingerprint = new ToolStripMenuItem();
                    subFingerprint.Text = "AAM "+ Common.g_sm.p_sFingerprintsManagement;
                    subFingerprint.ToolTipText = "";
                    subFingerprint.Image = BitmapImage2Bitmap(new BitmapImage(new Uri(@"pack://application:,,,/AAMAgent;component/Resource/Image/fingerprint_n.png"))); ;
                    subFingerprint.Click += (sender, e) =>
                    {
                        try
                        {
                            // An existing fingerprint window is reused rather than opened a second
                            // time.
                            if (AAMCSLibrary.Func.FindWindow("AAMAgent_FingerPrintWin") > 0)
                            {
                                m_LogonProcessWin.Show();
                            }
                            else
                            {
                                m_LogonProcessWin = new Windows.LogonProcessWin(ProcessID.FINGERPRINT, 500, 350);
                                m_LogonProcessWin.Show();
                            }
                        }
                        catch(Exception ex)
                        {
                            string sEx = ex.ToString();
                            AAMCSLibrary.Func.WriteLog(LOG_ERROR, "{0} call finger {1}", Func.LogPos("aamagent", "SetNoti"), sEx);
                        }
                        
                    };

                    menuStrip.Items.Add(subFingerprint);
                }

                // With neither flag set there are no items, and the icon gets no context menu.
                if(menuStrip.Items.Count > 0)
                {
                    _noti.ContextMenuStrip = menuStrip;
                }
                
            }
            catch(Exception ex)
            {
                string sEx = ex.ToString();
                AAMCSLibrary.Func.WriteLog(LOG_ERROR, "{0} SetNoti {1}", Func.LogPos("aamagent", "SetNoti"), sEx);
            }
            

        }

        #region Push

        // 푸시는 승인 기능만 체크
        private void StartPush()
        {
            Common.InitPush();

            // 임시 암호 내역 보기
            Common.g_push0._pushRecvComplete = new AAMCSLibrary.OnPushRecvComplete(OnPushRecv);
            // Callbacks are attached to both clients before ConnectServer, so any message after
            // connecting goes to OnPushRecv.
            Common.g_push1._pushRecvComplete = new AAMCSLibrary.OnPushRecvComplete(OnPushRecv);

            GC.Collect();
            GC.WaitForPendingFinalizers();
                
            // Expected format is "serverID|ip0,ip1|port"; for example, "S|hostA,hostB|5000" gives
            // IP0 hostA, IP1 hostB and port 5000. With fewer than three fields nothing connects
            // and the timer never starts.
            if (this.msPushServerInfo.Split('|').Length > 2)
            {
                string[] sSplit = this.msPushServerInfo.Split('|');
                string sServerID = sSplit[0];
                string[] sIps = sSplit[1].Split(',');
                if(sIps.Length > 0)
                {
                    this.m_sPushIP0 = sIps[0].Trim();
                }

                if (sIps.Length > 1)
                {
                    this.m_sPushIP1 = sIps[1].Trim();
                }

                // A non-numeric port makes int.Parse throw a FormatException, which escapes
                // StartPush and Init.
                int nPort = int.Parse(sSplit[2]);
                string sClientType = "AAMClient";
              
                if (this.m_sPushIP0 != "")
                {
                    if (Common.g_push0.ConnectServer(this.m_sPushIP0, nPort, sServerID, this.msUserID, sClientType))
                    {
                        AAMCSLibrary.Func.WriteLog(LOG_INFO, "{0} push connect 0 ok", Func.LogPos("aamagent", "StartPush"));
                    }
                    else
                    {
                        AAMCSLibrary.Func.WriteLog(LOG_INFO, "{0} push connect 0 nk", Func.LogPos("aamagent", "StartPush"));
                    }
                }

                if (this.m_sPushIP1 != "")
                {
                    if (Common.g_push1.ConnectServer(this.m_sPushIP1, nPort, sServerID, this.msUserID, sClientType))
                    {
                        AAMCSLibrary.Func.WriteLog(LOG_INFO, "{0} push connect 1 ok", Func.LogPos("aamagent", "StartPush"));
                    }
                    else
                    {
                        AAMCSLibrary.Func.WriteLog(LOG_INFO, "{0} push connect 1 nk", Func.LogPos("aamagent", "StartPush"));
                    }
                }

                // 10초 체크
                m_timerPushCheck.Interval = 10000;
                // The timer starts even if both connects failed, so the periodic check retries
                // them.
                m_timerPushCheck.Elapsed += OnTimerPushCheck;
                m_timerPushCheck.Start();
            }
            
        }

        /// <summary>
        /// Marshals to the UI thread because it creates windows. Only push_type "tpApproval" is
        /// handled. A missing key makes the JObject indexer return null, so ToObject throws, and
        /// the error is logged.
        /// </summary>
        private void OnPushRecv(string msg)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    AAMCSLibrary.Func.WriteLog(LOG_INFO, "{0} OnPushRecv msg => {1}", Func.LogPos("aamagent", "OnPushRecv"), msg);
                    JObject json = JObject.Parse(msg);

                    if(json != null)
                    {
                        if (json["push_type"].ToObject<string>() == "tpApproval")
                        {
                            string addText = "";
                            addText = addText + Common.g_sm.p_sRequesterName + " : " + json["user_name"].ToObject<string>() + " |  ";
                            addText = addText + Common.g_sm.p_sRequesterID + " : " + json["userid"].ToObject<string>() + " | ";

                            List<string> sInput = new List<string>();
                            sInput.Add(Common.g_sm.p_sApproverTempPassTitle);
                            sInput.Add(addText);

                            // CR and LF are removed so the URL is a single line for the window and
                            // the '^'-joined file.
                            string tempUrl = json["servicesite_url"].ToObject<string>().Replace("\n", "").Replace("\r", "");
                            sInput.Add(tempUrl);

                            DateTime current = DateTime.Now;
                            string inputTime = Common.g_sm.p_sTimeOfReceipt + " : " + current.ToString("yyyy.MM.dd HH:mm:ss");
                            sInput.Add(inputTime);

                            // 마지막으로 받은 암호 정보 파일에 기록
                            string tempStr = sInput[1] + "^" + sInput[2] + "^" + sInput[3];
                            AAMCSLibrary.Func.WriteFile(this.m_sTempPasswordFilePath, tempStr, false);

                            AAMCSLibrary.Func.WriteLog(LOG_ERROR, "{0} OnPushRecv 1", Func.LogPos("aamagent", "OnPushRecv"));

                            // If a message window already exists, its contents are replaced rather
                            // than a second window being opened.
                            if (AAMCSLibrary.Func.FindWindow("AAMAgent_MessageWin") > 0)
                            {
                                m_MessageWin?.ResetInfo(sInput);
                            }
                            else
                            {
                                m_MessageWin = new AAMAgent.Windows.MessageWin(sInput);
                                m_MessageWin.Show();
                            }
                        }
                    }
                    
                }
                catch (Exception ex)
                {
                    string sEx = ex.ToString();
                    AAMCSLibrary.Func.WriteLog(LOG_ERROR, "{0} OnPushRecv {1}", Func.LogPos("aamagent", "OnPushRecv"), sEx);
                }
            });
        }

        /// <summary>
        /// Runs on a pool thread every 10 s. For each configured slot that reports itself
        /// disconnected, PushCheck is called, and on success OnPushRecv is attached to that client
        /// again.
        /// </summary>
        public void OnTimerPushCheck(object sender, ElapsedEventArgs e)
        {
            if (this.m_sPushIP0 != "")
            {
                if (!Common.g_push0.IsConnected())
                {
                    if (Common.g_push0.PushCheck())
                    {
                        Common.g_push0._pushRecvComplete = new AAMCSLibrary.OnPushRecvComplete(OnPushRecv);
                    }
                }
            }

            if (this.m_sPushIP1 != "")
            {
                if (!Common.g_push1.IsConnected())
                {
                    if (Common.g_push1.PushCheck())
                    {
                        Common.g_push1._pushRecvComplete = new AAMCSLibrary.OnPushRecvComplete(OnPushRecv);
                    }
                }
            }

        }
        #endregion

        #region Common

        /// <summary>
        /// A GDI+ Bitmap built from a stream needs that stream to stay open; copying it into a new
        /// Bitmap lets the using block dispose the stream.
        /// </summary>
        public Bitmap BitmapImage2Bitmap(BitmapImage bitmapImage)
        {
            // BitmapImage --> Bitmap 변환
            using (MemoryStream outStream = new MemoryStream())
            {
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                enc.Save(outStream);
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(outStream);

                return new System.Drawing.Bitmap(bitmap);
            }
        }

        /// <summary>
        /// Checks the current Windows identity for the Administrators role; under UAC a
        /// non-elevated token reports false.
        /// </summary>
        public bool IsRunningAsAdministrator()
        {
            var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        #endregion

    }
}
