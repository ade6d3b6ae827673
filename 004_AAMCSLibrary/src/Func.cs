/*
 * Gathers static helpers for the service side of the program: launching processes (directly,
 * elevated through the shell, or into a given session through ApplicationLoader), stopping or
 * starting the AAMAgent tray, HTTP POST calls, small file, string and directory utilities, and
 * level-filtered logging. Logging runs through the static Log field, so InitLog must be called
 * before WriteLog writes anything; until then WriteLog returns silently. The agent start methods
 * read settings through ModifyRegistry, launch through RunAAMAgent, and then check the process
 * list again to confirm the launch. AAMttpPost takes its request from registry values and writes
 * the response back to them, using htd.bFinish to signal completion.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace AAMCSLibrary
{
    /// <summary>
    /// Holds no instance state. The only shared state is the static Log instance and the static
    /// level mask.
    /// </summary>
    public class Func
    {
        /// <summary>
        /// Both constants name the same folder, with and without the trailing backslash. The first
        /// form can have a file name appended to it directly.
        /// </summary>
        public const string AAM_INST_DIR = @"C:\AutoPasswordAccessManager\";
        public const string AAM_INST_DIR_N = @"C:\AutoPasswordAccessManager";

        /// <summary>
        /// Single-bit flags that are tested against m_nLogLevel with a bitwise AND. LV_ALL sets all
        /// eight low bits, so it passes any mask that is not zero.
        /// </summary>
        public const int LV_ALL = 255;
        public const int LV_ERR = 1;
        public const int LV_INF = 2;
        public const int LV_WRN = 4;
        public const int LV_DBG = 8;
        /// <summary>
        /// The default mask is 5 (4|1). LV_ERR and LV_WRN pass, and so does LV_ALL (255&amp;5=5),
        /// while LV_INF (2&amp;5=0) and LV_DBG (8&amp;5=0) are dropped. Nothing in this class
        /// changes the mask.
        /// </summary>
        static int m_nLogLevel = (LV_WRN | LV_ERR);

        /// <summary>
        /// Stays null until InitLog runs. Each InitLog call replaces it, so every later WriteLog
        /// from any caller goes to the newest file name.
        /// </summary>
        static LogHelper Log;

        #region SendMessageToApp
        public const int WM_USER = 0x400;

        /// <summary>
        /// Evaluates to 0x400+200, which is 1224. The receiving window must handle exactly this
        /// value.
        /// </summary>
        public const int WM_STOPTRAY_MSG = (WM_USER + 200);        //Tray을 종료.2021-02-26

        /// <summary>
        /// Passing null as the class name makes the match depend only on the exact window title.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Sends to the first top-level window whose title matches exactly. If no such window
        /// exists, it does nothing and reports nothing. SendMessage blocks until the target window
        /// procedure has handled the message.
        /// </summary>
        public static void SendMessageToApp(string windowTitle, int messageId, IntPtr wParam, IntPtr lParam)
        {
            IntPtr hWnd = FindWindow(null, windowTitle);

            if (hWnd != IntPtr.Zero)
            {
                SendMessage(hWnd, messageId, wParam, lParam);
            }
        }
        #endregion

        /// <summary>
        /// Returns the file's FileVersion string, or "" when any exception occurs, such as a
        /// missing file. A file without version info can also yield null.
        /// </summary>
        public static string GetVersion(string fileName)
        {
            string ver = "";
            try
            {
                ver = FileVersionInfo.GetVersionInfo(fileName).FileVersion;
            }
            catch(Exception e)
            {
                string str = e.ToString();
            }

            return ver;
        }

        //Command 실행
        public static bool CmdProcess(string sFile, string args)
        {
            try
            {
                // Starts the process without a shell or a window. It returns true as soon as the
                // start succeeds, without waiting or reading the exit code, and returns false on
                // any exception.
                ProcessStartInfo processInfo = new ProcessStartInfo(sFile, args)
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    ErrorDialog = false
                };
                Process.Start(processInfo);
                return true;
            }
            catch (Exception e)
            {
                string s = e.ToString();
            }
            return false;
        }

        //프로세스 실행
        public static bool RunProcess(string sFile, string args, bool bAdmin, bool bWait)
        {
            try
            {
                var proc = new System.Diagnostics.Process();

                proc.StartInfo.FileName = sFile;
                proc.StartInfo.Arguments = args;
                // runas는 셸 실행에서만 적용된다.
                proc.StartInfo.UseShellExecute = bAdmin;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.RedirectStandardOutput = false;
                if (bAdmin)
                    proc.StartInfo.Verb = "runas";
                 proc.Start();
                // With bWait the call blocks until the child exits. The result is still true
                // whatever exit code the child returns. A start that throws returns false, and
                // this includes the user declining the elevation prompt.
                if (bWait)
                    proc.WaitForExit();
                // Dispose only releases this object's handle; the started process keeps running.
                proc.Dispose();
                return true;
            }
            catch (Exception e)
            {
                string str = e.ToString();
            }
            return false;
        }

        #region "Resource file function"
        /// <summary>
        /// Copies everything from the stream's current position to its end into memory. The input
        /// stream is not closed here.
        /// </summary>
        public static byte[] ReadFully(Stream input)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The manifest name must match exactly, including its namespace prefix. An unknown name
        /// gives a null stream, and the resulting exception from ReadFully propagates to the
        /// caller.
        /// </summary>
        public static byte[] ReadByteResourceFile(Assembly assem, string filename)
        {
            using (Stream resFilestream = assem.GetManifestResourceStream(filename))
            {
                return ReadFully(resFilestream);
            }
        }
        #endregion

        #region Tray 프로그램 제어 Windows Message
        public static void KillAAMAgentTray()
        {
            // Goes through the window-title path, so nothing happens when no window is titled
            // "AAMAgent".
            SendMessageToApp("AAMAgent", WM_STOPTRAY_MSG, IntPtr.Zero, IntPtr.Zero);
        }
        #endregion

        #region 2021-02-25
        /// <summary>
        /// An alternative stop request sent over loopback TCP instead of a window message. Any
        /// failure, such as no listener on the port, is swallowed, so the caller cannot tell
        /// whether the message was delivered.
        /// </summary>
        public static void KillAAMAgentTrayByTcp()
        {
            TcpClient client = null;
            try
            {
                //메시지 보내기
                client = new TcpClient("127.0.0.1", 45454);
                string s = "stop";
                // The frame is always 8 bytes: the ASCII text followed by zero padding.
                byte[] buff = new byte[8];
                for (int i = 0; i < 8; i++)
                    buff[i] = 0;

                var bytes = Encoding.ASCII.GetBytes(s);
                // "stop" fills the first four bytes, so the buffer becomes
                // 's','t','o','p',0,0,0,0.
                Array.Copy(bytes, buff, bytes.Length);

                //Tray 프로그램으로 Stop 메시지 날림.
                NetworkStream stream = client.GetStream();
                stream.Write(buff, 0, buff.Length);

                //Socket 닫고 종료.
                stream.Close();
                client.Close();
            }
            catch (Exception)
            {
                // client stays null when the constructor itself threw, which is why the
                // null-conditional call is needed.
                client?.Close();
            }
        }

        /// <summary>
        /// Returns false without launching when AAMAgentType is empty or an AAMAgent process
        /// already exists. Otherwise it returns true only if the launch succeeded and the process
        /// is still listed right afterwards.
        /// </summary>
        public static bool StartAAMAgentTray(string sPath, int sessionid)
        {
            bool bRet = false;

            ModifyRegistry myRegistry = new ModifyRegistry();
            string agenttype = myRegistry.Read("AAMAgentType", "");
            string lang = myRegistry.Read("InstallerLanguage", "");
            string pushinfo = myRegistry.Read("PushServerInfo", "");
            string userid = myRegistry.Read("UserID", "");
            // Joins the four values with '^'. For example, "A", "1042", "p" and "u" give
            // "A^1042^p^u". Empty values leave adjacent carets in the result.
            string args = string.Format("{0}^{1}^{2}^{3}", agenttype, lang, pushinfo, userid);

            if (agenttype != "")
            {
                if (Process.GetProcessesByName("AAMAgent").Length < 1)
                {
                    // The parts are separated by spaces, so the receiver sees three arguments only
                    // when no registry value contains a space.
                    string param = "tray " + "E007C2C33CA9446CBE1CA2B8126770F7" + " " + args;
                    bRet = RunAAMAgent(sPath, sessionid, param);

                    //check Processe 2021-02-25 start.
                    if (bRet == true)
                    {
                        //Check AAMAgent Process
                        Process[] processes = Process.GetProcessesByName("AAMAgent");
                        // The process list is checked once, right after the launch. A child that
                        // has already exited makes the result false.
                        if (processes.Length < 1)
                            bRet = false;
                    }
                    //check Processe 2021-02-25 end.
                }
            }

            GC.Collect();
            GC.WaitForPendingFinalizers();

            return bRet;
        }

        /// <summary>
        /// Uses the same gating and the same post-launch check as StartAAMAgentTray, but passes no
        /// arguments. Only AAMAgentType is read from the registry.
        /// </summary>
        public static bool StartAAMAgent(string sPath, int sessionid)
        {
            bool bRet = false;

            //Check ID
            ModifyRegistry myRegistry = new ModifyRegistry();
            string agenttype = myRegistry.Read("AAMAgentType", "");
            
            if (agenttype != "")
            {
                if (Process.GetProcessesByName("AAMAgent").Length < 1)
                {
                    bRet = RunAAMAgent(sPath, sessionid, "");

                    //check Processe 2021-02-25 start.
                    if (bRet == true)
                    {
                        //Check AAMAgent Process
                        Process[] processes = Process.GetProcessesByName("AAMAgent");
                        if (processes.Length < 1)
                            bRet = false;
                    }
                    //check Processe 2021-02-25 end.
                }
            }

            GC.Collect();
            GC.WaitForPendingFinalizers();

            return bRet;
        }

        #endregion

        //AMAgent.exe run
        public static bool RunApp(string sFileFullPath, int sessionid, string args)
        {
            // A missing file returns false before any launch is attempted.
            if (!File.Exists(sFileFullPath)) return false;

            string sPath = sFileFullPath;

            // The command line is the path, a space, then args. The path is not quoted.
            if (args != "")
                sPath = sPath + " " + args;

            ApplicationLoader.PROCESS_INFORMATION procInfo;
            // The session id is cast to uint. The returned process information is discarded, so
            // only the loader's success flag reaches the caller.
            bool ret = ApplicationLoader.StartProcessAndBypassUAC((uint)sessionid, sPath, out procInfo, false);

            GC.Collect();
            GC.WaitForPendingFinalizers();

            return ret;
        }

        //App 실행
        public static bool RunAAMAgent(string sPath, int sessionid, string sArgs)
        {
            // sPath must end with a separator, because the executable name is appended directly.
            // For example, "C:\dir\" becomes "C:\dir\AAMAgent.exe".
            StringBuilder sNewPath = new StringBuilder();
            sNewPath.Append(sPath);
            sNewPath.Append("AAMAgent.exe");

            FileInfo fi = new FileInfo(sNewPath.ToString());
            if (!fi.Exists)
            {
                sNewPath = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
                return false;
            }

            // Arguments are appended only after the existence check, which has to test the bare
            // executable path.
            if (sArgs != "")
            {
                sNewPath.Append(" ");
                sNewPath.Append(sArgs);
            }

            ApplicationLoader.PROCESS_INFORMATION procInfo;
            bool ret = ApplicationLoader.StartProcessAndBypassUAC((uint)sessionid, sNewPath.ToString(), out procInfo, false);
            sNewPath = null;

            GC.Collect();
            GC.WaitForPendingFinalizers();

            return ret;
        }

        /// <summary>
        /// Unlike the other RunApp overload, this one always launches into session 0. It also
        /// always appends a space, even when sArgs is empty.
        /// </summary>
        public static bool RunApp(string sPath, string sFile, string sArgs)
        {
            string newPath = sPath + sFile;
            FileInfo fi = new FileInfo(newPath);
            if (!fi.Exists)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();

                WriteLog(LV_ERR, "{0} Function End !! Error ! AMWorkStation.exe File does not exist", LogPos("AMService", "RunApp"));
                return false;
            }

            newPath = newPath + " " + sArgs;

            ApplicationLoader.PROCESS_INFORMATION procInfo;
            bool ret = ApplicationLoader.StartProcessAndBypassUAC(0, newPath, out procInfo, false);

            GC.Collect();
            GC.WaitForPendingFinalizers();

            return ret;
        }

        /// <summary>
        /// POSTs reqstring as a form-urlencoded body. It returns the response text, or "" on a
        /// WebException, in which case errcode is set to the HTTP status or to -1 when no response
        /// was received. errcode is left untouched on success, so callers must initialise it.
        /// Exceptions other than WebException propagate to the caller.
        /// </summary>
        public static string GetHttpPOST(string reqstring, string url, string encode, ref int errcode)
        {
            #region HTTP GET, POST Request
            string resultContent = string.Empty;

            try
            {
                // The callback is set on ServicePointManager, so it applies to the whole process
                // and stays set for later requests. It accepts a certificate only when there are
                // no policy errors.
                if (url.IndexOf("https://") >= 0)
                {
                    ServicePointManager.ServerCertificateValidationCallback =
                    delegate (
                    Object sender1,
                    X509Certificate certificate,
                    System.Security.Cryptography.X509Certificates.X509Chain chain,
                    System.Net.Security.SslPolicyErrors sslPolicyErrors)
                    {
                        return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                    };
                }

                HttpWebRequest httpWReq = (HttpWebRequest)WebRequest.Create(url);
                httpWReq.Method = "POST";

                Stream os = null;
                byte[] param = null;

                if (reqstring != null)
                {
                    string sParam = string.Empty;
                    sParam = reqstring;

                    // The body encoding is chosen as follows: null, empty or "UTF-8" gives UTF-8;
                    // "EUC-KR" gives EUC-KR; any other name gives ks_c_5601-1987. The response is
                    // still decoded with encode itself, so "CP949" sends a ks_c body but reads the
                    // reply as CP949.
                    if (string.IsNullOrEmpty(encode) || encode == "UTF-8")
                    {
                        param = Encoding.UTF8.GetBytes(sParam);
                        httpWReq.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
                    }
                    else if (encode == "EUC-KR")
                    {
                        param = Encoding.GetEncoding("EUC-KR").GetBytes(sParam);
                        httpWReq.ContentType = "application/x-www-form-urlencoded; charset=EUC-KR";
                    }
                    else
                    {
                        param = Encoding.GetEncoding("ks_c_5601-1987").GetBytes(sParam);
                        httpWReq.ContentType = "application/x-www-form-urlencoded; charset=ks_c_5601-1987";
                    }
                    // HttpWebRequest needs ContentLength to be set before the request stream is
                    // opened.
                    httpWReq.ContentLength = param.Length;
                    os = httpWReq.GetRequestStream();

                    os.Write(param, 0, param.Length);
                }
                else
                {
                    // A null reqstring sends an empty POST with no content type.
                    httpWReq.ContentLength = 0;
                    os = httpWReq.GetRequestStream();
                }

                // Closing the request stream finishes the upload before GetResponse is called.
                os.Flush();
                os.Close();

                using (HttpWebResponse httpWResp = (HttpWebResponse)httpWReq.GetResponse())
                {
                    // Encoding.GetEncoding throws ArgumentException for an unknown name. That
                    // exception is not a WebException, so it propagates to the caller.
                    StreamReader srResult = new StreamReader(httpWResp.GetResponseStream(), Encoding.GetEncoding(string.IsNullOrEmpty(encode) ? "UTF-8" : encode));

                    resultContent = srResult.ReadToEnd();
                    srResult.Close();
                    httpWResp.Close();
                }

                #endregion
            }
            catch (WebException e)
            {
                resultContent = "";
                if (e.Response is HttpWebResponse)
                    errcode = (int)((HttpWebResponse)e.Response).StatusCode;
                else
                    errcode = -1;
                e.Response?.Close();
            }

            return resultContent;
        }

        //sso
        public static string RequestCmdSSO(string msg, int iPort)
        {
            // "9999" stays the result whenever the POST fails or throws. For example, an HTTP 500
            // sets resultcode to 500, so the body is ignored.
            string resp = "9999";
            try
            {
                // Always targets loopback, using the caller's port and the fixed path /callCmd.
                string url = string.Format("http://127.0.0.1:{0}/callCmd", iPort);

                string paramEncode = "UTF-8";

                int resultcode = 0;
                string sResult = Func.GetHttpPOST(msg, url, paramEncode, ref resultcode);
                if (resultcode == 0)
                    resp = sResult;
            }
            catch (Exception e)
            {
                string s = e.ToString();
            }

            return resp;
        }

        //수신 us_code 변환...
        public static byte[] StringToByteArray(string hex)
        {
            int NumberChar = hex.Length;
            byte[] bytes = new byte[NumberChar / 2];
            for (int i = 0; i < NumberChar; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }

        #region 파일 처리.
        /// <summary>
        /// Returns "" on success and the exception text on failure. WriteLine adds a line break
        /// after sData.
        /// </summary>
        public static string WriteFile(string sFilePath, string sData, bool bAppend)
        {
            string sErr = "";
            try
            {
                // When not appending, any existing file is removed first so the write starts from
                // an empty file.
                if (!bAppend)
                {
                    //파일 삭제
                    if (System.IO.File.Exists(sFilePath))
                    {
                        System.IO.File.Delete(sFilePath);
                    }
                }

                using (StreamWriter sw = new StreamWriter(sFilePath, bAppend))
                {
                    sw.WriteLine(sData);

                    sw.Close();
                }

            }
            catch (Exception e)
            {
                sErr = e.ToString();
            }

            return sErr;
        }

        /// <summary>
        /// Returns "" on any error, which cannot be told apart from an empty file.
        /// </summary>
        public static string ReadFile(string sFilePath)
        {
            try
            {
                return System.IO.File.ReadAllText(sFilePath);
            }
            catch(Exception e)
            {
                string str = e.ToString();
            }
            return "";
        }
        #endregion

        #region "Find Window"
        public static int FindWindow(string sTitle)
        {
            IntPtr ptr = FindWindow(null, sTitle);

            // Returns 0 when no window matches. The unchecked cast keeps only the low 32 bits of
            // the handle.
            return (int)ptr.ToInt64();
        }
        #endregion

        //Window sso result parsing.
        public static System.Collections.Generic.Dictionary<string, string> ParseSSOResult(string sVal)
        {
            System.Collections.Generic.Dictionary<string, string> dict = new System.Collections.Generic.Dictionary<string, string>();
            string[] results = sVal.Replace("{", "").Replace("}", "").Replace("\"", "").Split(',');

            foreach (string sub in results)
            {
                string[] temp = sub.Split(':');
                // Pieces without a colon are skipped. When a key repeats, the later entry
                // overwrites the earlier one.
                if (temp.Length > 1)
                    dict[temp[0]] = temp[1];
            }

            return dict;
        }

        /// <summary>
        /// Does nothing when the root is missing. Any exception from a locked or protected file
        /// propagates, and the directories already deleted stay deleted.
        /// </summary>
        public static void DeleteDirectory(string sRootPath)
        {
            if (Directory.Exists(sRootPath))
            {
                DirectoryInfo di = new DirectoryInfo(sRootPath);

                foreach (DirectoryInfo subdi in di.GetDirectories())
                {
                    Directory.Delete(subdi.FullName, true);
                }

                Directory.Delete(sRootPath, true);
            }
        }

        public static void InitLog(string sFileName)
        {
            Log = new LogHelper(sFileName);
        }

        /// <summary>
        /// The message must first pass the mask, and is then dispatched by exact value. A combined
        /// value such as LV_ERR|LV_WRN (5) passes the mask but falls through to Log_Info. Format
        /// errors are swallowed.
        /// </summary>
        public static void WriteLog(int nLogLevel, string strformat, params object[] args)
        {
            if (Log == null) return;

            try
            {
                if ((m_nLogLevel & nLogLevel) == 0) return; //log display flag

                string sMsg = string.Format(strformat, args);

                // LogHelper applies its own UsingLogLevel filter after this one. That filter
                // defaults to Trace, the first enum member, so it passes everything unless
                // SetLogLevel has been called.
                if (nLogLevel == LV_ALL)
                    Log.Log_Trace(sMsg);
                else if (nLogLevel == LV_ERR)
                    Log.Log_Exception(sMsg);
                else if (nLogLevel == LV_DBG)
                    Log.Log_Debug(sMsg);
                else if (nLogLevel == LV_WRN)
                    Log.Log_Warnning(sMsg);
                else
                    Log.Log_Info(sMsg);
            }
            catch (Exception e)
            {
                string s = e.ToString();
            }
        }

        /// <summary>
        /// Builds a location tag "[title][file - Nln - member]". Callers here pass a second
        /// positional argument, which overrides CallerMemberName. For example, LogPos("AMService",
        /// "RunApp") with lineNum 57 in Func.cs gives "[AMService][Func.cs - 57ln - RunApp]".
        /// </summary>
        public static string LogPos(
            string sTitle = "",
            [CallerMemberName] string callername = "",
            [CallerFilePath] string callerfile = "",
            [CallerLineNumber] int lineNum = 0)
        {
            string filename = callerfile;
            // Only backslashes are recognised, so a path that uses forward slashes is kept whole.
            int nPos = filename.LastIndexOf('\\');
            if (nPos != -1)
                filename = filename.Substring(nPos + 1, filename.Length - (nPos + 1));

            return string.Format("[{0}][{1} - {2}ln - {3}]", sTitle, filename, lineNum, callername);
        }

        #region KillProcess
        /// <summary>
        /// An exception from Kill, such as access denied, propagates and leaves the remaining
        /// processes running.
        /// </summary>
        public static void KillProcessAll(string sName)
        {
            Process[] proces = Process.GetProcessesByName(sName);

            for (int i = 0; i < proces.Length; i++)
            {
                proces[i].Kill();

                // Logs once, after the first kill, and only when at least one process was found.
                if (i == 0)
                    Func.WriteLog(Func.LV_ALL, "{0} KillProcessAll {1}", Func.LogPos("AMService", "KillProcessAll"), sName);
            }
        }
        #endregion

        #region HTTP POST 2021-03-10
        /// <summary>
        /// Works as a registry handoff. AHP0 holds the URI and AHP1 the JSON body, and both are
        /// reset before sending, so each request is consumed once even if it fails. On status 200
        /// it writes the status and body back, sets AHP to 1 and sets htd.bFinish. On a failure the
        /// reset values remain and bFinish is left untouched.
        /// </summary>
        public static async System.Threading.Tasks.Task AAMttpPost(HttpThreadData htd)
        {
            // Replaces the shared logger for the whole process, so later WriteLog calls from any
            // caller write to the "AAMUpdate" file.
            Func.InitLog("AAMUpdate");

            string code = "0";
            string result = "";
            ModifyRegistry myRegistry = new ModifyRegistry();

            try
            {
                string preferredLang = myRegistry.Read("InstallerLanguage", "");

                /* 리셋처리. */
                string uri_str = myRegistry.Read("AHP0", "");
                string sJson = myRegistry.Read("AHP1", "");
                myRegistry.Write("AHP0", "0", Microsoft.Win32.RegistryValueKind.String);
                myRegistry.Write("AHP1", "", Microsoft.Win32.RegistryValueKind.String);

                // An empty URI means nothing is sent. An invalid URI makes the Uri constructor
                // throw into the outer catch.
                if (uri_str != "")
                {
                    Func.WriteLog(Func.LV_ALL, "{0} AAMttpPost {1}", Func.LogPos("AAMUpdate", "AAMttpPost"), sJson);

                    var content = new StringContent(sJson, Encoding.UTF8, "application/json");
                    Uri uri = new Uri(uri_str);

                    //last session cookie
                    string cok = myRegistry.Read("LastCookie", "");
                    // The cookie is stored as "name=value" and is cleared as soon as it is read,
                    // so it is sent at most once unless a new one is saved.
                    myRegistry.Write("LastCookie", "", Microsoft.Win32.RegistryValueKind.String);

                    Func.WriteLog(Func.LV_ALL, "{0} AAMttpPost send cookie {1}", Func.LogPos("AAMUpdate", "AAMttpPost"), cok.Split('=')[0]);

                    // Create a new CookieContainer to store the cookies
                    var cookieContainer = new CookieContainer();

                    // Create a new HttpClientHandler and set its CookieContainer property
                    var handler = new HttpClientHandler();
                    handler.UseCookies = true;

                    if (cok != "")
                    {
                        var cookies = cok.Split('=');
                        // A value that contains another '=' is cut after its second part. A string
                        // with no '=' throws here, so the request is abandoned in the outer catch.
                        cookieContainer.Add(uri, new Cookie(cookies[0], cookies[1]));
                    }

                    handler.CookieContainer = cookieContainer;

                    // Create a new HttpClient with the custom handler
                    using (var client = new HttpClient(handler))
                    {
                        client.DefaultRequestHeaders.Accept.Add(
                             new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                        // Set the desired language(s) as the Accept-Language header
                        if (preferredLang == "1042")
                            client.DefaultRequestHeaders.AcceptLanguage.Add(
                                                    new System.Net.Http.Headers.StringWithQualityHeaderValue("ko-KR"));
                        else
                            client.DefaultRequestHeaders.AcceptLanguage.Add(
                                                    new System.Net.Http.Headers.StringWithQualityHeaderValue("en-US"));

                        var cts = new System.Threading.CancellationTokenSource();
                        // A post that takes longer than 10 seconds is cancelled, and the resulting
                        // TaskCanceledException ends in the outer catch.
                        cts.CancelAfter(TimeSpan.FromSeconds(10));

                        Func.WriteLog(Func.LV_ALL, "{0} AAMttpPost PostAsync 0 =====", Func.LogPos("AAMUpdate", "AAMttpPost"));

                        //My Server Ack.
                        HttpResponseMessage response = await client.PostAsync(uri, content, cts.Token);

                        Func.WriteLog(Func.LV_ALL, "{0} AAMttpPost PostAsync 1 =====", Func.LogPos("AAMUpdate", "AAMttpPost"));

                        // A non-success status throws into the outer catch, so code never holds a
                        // status outside 2xx. Any 2xx status other than 200, such as 204, skips
                        // the write-back.
                        response.EnsureSuccessStatusCode();
                        code = ((int)response.StatusCode).ToString();

                        Func.WriteLog(Func.LV_ALL, "{0} AAMttpPost StatusCode {1}", Func.LogPos("AAMUpdate", "AAMttpPost"), code);
                        Func.WriteLog(Func.LV_ALL, "{0} AAMttpPost response => {1}", Func.LogPos("AAMUpdate", "AAMttpPost"), response.ToString());

                        if (code == "200")
                        {
                            Func.WriteLog(Func.LV_ALL, "{0} AAMttpPost PostAsync 2 =====", Func.LogPos("AAMUpdate", "AAMttpPost"));

                            //jsessionid 저장.
                            foreach (Cookie c in cookieContainer.GetCookies(uri))
                            {
                                if (c.Name == "JSESSIONID" || c.Name == "JSESSIONID_BDP")
                                {
                                    string s = "JSESSIONID=" + c.Value;
                                    myRegistry.Write("LastCookie", s, Microsoft.Win32.RegistryValueKind.String);

                                    Func.WriteLog(Func.LV_ALL, "{0} AAMttpPost recv cookie {1}", Func.LogPos("AAMUpdate", "AAMttpPost"), c.Name);

                                    break;
                                }
                            }

                            Func.WriteLog(Func.LV_ALL, "{0} AAMttpPost PostAsync 3 =====", Func.LogPos("AAMUpdate", "AAMttpPost"));

                            try
                            {
                                //공백 이 들어올 경우 오류 처리
                                result = await response.Content.ReadAsStringAsync();
                            }
                            catch (Exception e)
                            {
                                Func.WriteLog(Func.LV_ALL, "{0} ReadAsStringAsync {1}", Func.LogPos("AAMUpdate", "AAMttpPost"), e.ToString());
                                // After a failed read, result stays "" and code "0" is still
                                // written back together with the finish flag.
                                code = "0";
                            }

                            Func.WriteLog(Func.LV_ALL, "{0} AAMttpPost {1}", Func.LogPos("AAMUpdate", "AAMttpPost"), result);

                            myRegistry.Write("AHP0", code, Microsoft.Win32.RegistryValueKind.String);
                            myRegistry.Write("AHP1", result, Microsoft.Win32.RegistryValueKind.String);
                            // AHP is written last, after the status and the body.
                            myRegistry.Write("AHP", 1, Microsoft.Win32.RegistryValueKind.DWord);

                            htd.bFinish = true;
                        }
                    }

                    Func.WriteLog(Func.LV_ALL, "{0} AAMttpPost PostAsync 4 =====", Func.LogPos("AAMUpdate", "AAMttpPost"));
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a timeout, cookie parsing and a non-success status, is
                // only logged here and leaves htd.bFinish unchanged.
                string s = ex.ToString();
                Func.WriteLog(Func.LV_ALL, "{0} AAMttpPost exception => {1}", Func.LogPos("AAMUpdate", "AAMttpPost"), s);
            }
        }
        #endregion
    }
}
