/*
 * Static helpers for a Windows service that manages a per-user agent process. They find and signal
 * windows by title, start processes directly or through ApplicationLoader into a chosen session,
 * and send HTTP POSTs with HttpWebRequest and HttpClient. They also cover small file and string
 * utilities and level-filtered logging. Registry values read through ModifyRegistry build the
 * agent's start-up arguments and drive the update POST, which writes its outcome back to the
 * registry for another reader. InitLog must run first, because until then WriteLog returns without
 * doing anything; many helpers swallow exceptions and report failure as false, "" or an error
 * code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.Win32;

using System.Security.Principal;
using System.ServiceProcess;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net.Http;

namespace AAMCSLibrary
{
	public class Func
	{
		/// <summary>
		/// Install folder with a trailing backslash, so a file name can be appended directly, e.g.
		/// AAM_INST_DIR + "AAMAgent.exe".
		/// </summary>
		public const string AAM_INST_DIR = @"C:\AutoPasswordAccessManager\";
		public const string AAM_INST_DIR_N = @"C:\AutoPasswordAccessManager";

		//Log
		public const int LV_ALL = 0xff;			// ALL
		/// <summary>
		/// Bit flags tested against m_nLogLevel; LV_ALL (0xff) overlaps every flag, so it passes
		/// the filter whenever any level is enabled.
		/// </summary>
		public const int LV_ERR = 0x1;			// Error
		public const int LV_INF = 0x2;			// 중요Infomation
		public const int LV_WRN = 0x4;			// Warnning
		public const int LV_DBG = 0x8;			// Debug

		/// <summary>
		/// Stays null until InitLog runs, and WriteLog checks for that before using it.
		/// </summary>
		private static LogHelper Log;
		[DllImport("user32.dll")]
		public static extern IntPtr FindWindow([MarshalAs(UnmanagedType.LPTStr)] string lpClassName, [MarshalAs(UnmanagedType.LPTStr)] string lpWindowName);
		[DllImport("user32.dll")]
		public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

		public const int WM_USER = 0x0400;
		/// <summary>
		/// Custom message id 0x0400 + 200 = 0x04C8; the receiving window must compare against the
		/// same value.
		/// </summary>
		public const int WM_STOPTRAY_MSG = (WM_USER + 200);

		/// <summary>
		/// Matches a top-level window by its title only (the class is null); if no window has that
		/// title, nothing is sent, and SendMessage waits until the window has handled the message.
		/// </summary>
		public static void SendMessageToApp(string windowTitle, int messageId, IntPtr wParam, IntPtr lParam)
		{
			IntPtr ptr = FindWindow(null, windowTitle);
			if (ptr != IntPtr.Zero)
			{
				SendMessage(ptr, messageId, wParam, lParam);
			}
		}
		/// <summary>
		/// Returns "" when the file cannot be read; FileVersion can itself be null for a file that
		/// carries no version resource.
		/// </summary>
		public static string GetVersion(string fileName)
		{
			string version = "";
			try
			{
				FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(fileName);
				version = fvi.FileVersion;
			}
			catch (Exception e)
			{
				string sErr = e.ToString();
			}
			return version;
		}
		/// <summary>
		/// Starts the process and returns at once without waiting or disposing, so true only means
		/// the start call succeeded.
		/// </summary>
		public static bool CmdProcess(string sFile, string args)
		{
			try
			{
				ProcessStartInfo psi = new ProcessStartInfo(sFile, args);
				psi.CreateNoWindow = true;
				psi.UseShellExecute = false;
				psi.ErrorDialog = false;
				Process.Start(psi);
				return true;
			}
			catch (Exception e)
			{
				string sErr = e.ToString();
			}
			return false;
		}
		public static bool  RunProcess(string sFile,string args,bool bAdmin,bool bWait)
		{
			try
			{
				Process app = new Process();
				app.StartInfo.FileName = sFile;
				app.StartInfo.Arguments = args;
				app.StartInfo.UseShellExecute = false;
				app.StartInfo.CreateNoWindow = true;
				app.StartInfo.RedirectStandardOutput = false;
				if(bAdmin) app.StartInfo.Verb = "runas";

				app.Start();
				// With bWait the caller blocks until the child exits; Dispose only releases the
				// Process object and does not stop the child.
				if(bWait) app.WaitForExit();
				app.Dispose();
				return true;
			}
			catch (Exception e)
			{
				string sErr = e.ToString();
			}		
			return false;
		}



		/// <summary>
		/// Reads the contents of input into a byte array. Doesn't close the stream.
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
		/// filename must match a manifest resource name of assem exactly; the stream is disposed
		/// here after ReadFully copies it.
		/// </summary>
		public static byte[] ReadByteResourceFile(Assembly assem, string filename)
		{
			using (Stream input = assem.GetManifestResourceStream(filename))
			{
				return ReadFully(input);
			}
		}

		/// <summary>
		/// Window-message route for stopping the tray; KillAAMAgentTrayByTcp sends the same request
		/// over a local socket instead.
		/// </summary>
		public static void KillAAMAgentTray()
		{
			SendMessageToApp("AAMAgent", WM_STOPTRAY_MSG, IntPtr.Zero, IntPtr.Zero);
		}
		public static void KillAAMAgentTrayByTcp()
		{
			try
			{
				// Throws when nothing listens on the local port, and the empty catch makes that a
				// silent no-op.
				TcpClient client = new TcpClient("127.0.0.1", 45454);
				string data = "stop";


				// The listener gets a fixed 8-byte frame, "stop" followed by four zero bytes; a
				// command longer than 8 ASCII bytes would make Array.Copy throw.
				byte[] byte_ = new byte[8];

				for (int i = 0; i < 8; i++)
				{
					byte_[i] = 0;
				}

				var byte_data = System.Text.Encoding.ASCII.GetBytes(data);
				Array.Copy(byte_data, byte_, byte_data.Length);
				NetworkStream stream = client.GetStream();
				stream.Write(byte_, 0, byte_.Length);
				stream.Close();
				client.Close();
			}
			catch (Exception)
			{

			}
		}


		/// <summary>
		/// Launches only when AAMAgentType is non-empty and no process named AAMAgent exists in any
		/// session, so it also returns false when the agent is already running. After a successful
		/// launch it looks for the process again and reports false if it still does not appear.
		/// </summary>
		public static bool StartAAMAgentTray(string sPath,int sessionid)
		{
			bool bRet = false;
			

			ModifyRegistry regs = new ModifyRegistry();
			string sAAMAgentType = regs.Read("AAMAgentType", "");
			string sAAMAgentLang = regs.Read("InstallerLanguage", ""); 
			string sMyPushServer = regs.Read("PushServerInfo", "");
			string sAAMClientID = regs.Read("UserID", "");


			//팝업 재접속을 위해서 정보추가
			string strInfo = sAAMAgentType + "^" + sAAMAgentLang + "^" + sMyPushServer + "^" + sAAMClientID;


			if (sAAMAgentType != "")
			{
				Process[] processes = Process.GetProcessesByName("AAMAgent");
				if (processes.Length < 1)
				{
					// The literal token goes through unchanged, ahead of the joined registry
					// values.
					string strArg = "tray E007C2C33CA9446CBE1CA2B8126770F7 " + strInfo;
					bRet = RunAAMAgent(sPath,sessionid, strArg);
					if(bRet)
                    {
						processes = Process.GetProcessesByName("AAMAgent");
						if (processes.Length < 1)
						{
							bRet = false;
						}
					}
				}
			}
			regs = null;
			GC.Collect();
			GC.WaitForPendingFinalizers();

			return bRet;
		}
		/// <summary>
		/// Same checks as StartAAMAgentTray, but the agent starts with no arguments.
		/// </summary>
		public static bool StartAAMAgent(string sPath, int sessionid)
		{
			bool bRet = false;

			
			ModifyRegistry regs = new ModifyRegistry();
			string sAAMAgentType = regs.Read("AAMAgentType", "");
			if (sAAMAgentType != "")
			{
				Process[] processes = Process.GetProcessesByName("AAMAgent");
				if (processes.Length < 1)
				{

					bRet = RunAAMAgent(sPath, sessionid, "");
					if (bRet)
					{
						processes = Process.GetProcessesByName("AAMAgent");
						if (processes.Length < 1)
						{
							bRet = false;
						}
					}
				}
			}
			regs = null;
			GC.Collect();
			GC.WaitForPendingFinalizers();

			return bRet;
		}
		/// <summary>
		/// Builds one command line as path, a space, then args, and starts it in the given session;
		/// returns false without trying when the file is missing.
		/// </summary>
		public static bool RunApp(string sFileFullPath, int sessionid, string args)
		{
			if (!File.Exists(sFileFullPath))
				return false;


			var fullpath = sFileFullPath;
			if (args != "")
			{
				fullpath = fullpath + " " + args;
			}

			ApplicationLoader.PROCESS_INFORMATION procInfo;
			bool bRet = ApplicationLoader.StartProcessAndBypassUAC((uint)sessionid, fullpath, out procInfo);
			GC.Collect();
			GC.WaitForPendingFinalizers();

			return bRet;
		}


		/// <summary>
		/// sPath is concatenated directly, so it must end with a separator, as AAM_INST_DIR does.
		/// </summary>
		public static bool RunAAMAgent(string sPath, int sessionid, string sArgs)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(sPath);
			sb.Append("AAMAgent.exe");
			
			FileInfo fi = new FileInfo(sb.ToString());
			if (!fi.Exists)
			{
				fi = null;
				sb = null;
				GC.Collect();
				GC.WaitForPendingFinalizers();

				return false;
			}
			if (sArgs != "")
			{
				sb.Append(" ");
				sb.Append(sArgs);

			}
			ApplicationLoader.PROCESS_INFORMATION procInfo;
			bool bRet = ApplicationLoader.StartProcessAndBypassUAC((uint)sessionid, sb.ToString(), out procInfo);
			fi = null;
			sb = null;
			GC.Collect();
			GC.WaitForPendingFinalizers();

			return bRet;
		}
		/// <summary>
		/// Always targets session 0 and always appends a space plus sArgs, even when sArgs is
		/// empty.
		/// </summary>
		public static bool RunApp(string sPath,string sFile,string sArgs)
		{
			var path = sPath;
			var fullpath = path + sFile;

			FileInfo fi = new FileInfo(fullpath);
			if (!fi.Exists)
			{
				fi = null;
				GC.Collect();
				GC.WaitForPendingFinalizers();

				WriteLog(LV_ERR, "{0} Function End !! Error ! AMWorkStation.exe File does not exist", Func.LogPos("AMService", "RunApp"));
				return false;
			}

			
			fullpath = fullpath + " " + sArgs;			
			ApplicationLoader.PROCESS_INFORMATION procInfo;
			bool bRet = ApplicationLoader.StartProcessAndBypassUAC(0, fullpath, out procInfo);
			fi = null;
			GC.Collect();
			GC.WaitForPendingFinalizers();

			return bRet;
		}
		/// <summary>
		/// errcode is written only when a WebException occurs (the HTTP status, or -1 when there
		/// was no response), so callers must set it to 0 beforehand; other exceptions propagate to
		/// the caller.
		/// </summary>
		public static string GetHttpPOST(string reqstring, string url, string encode, ref int errcode)
		{
			string result = string.Empty;
			try
			{
				if (url.IndexOf("https://") > -1)
				{
					// The callback is process-wide on ServicePointManager and affects every later
					// request; it accepts a certificate only when there are no policy errors.
					ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };
				}

				HttpWebRequest objRequest = (HttpWebRequest)WebRequest.Create(url);
				objRequest.Method = "POST";

				Stream sendStream = null;
				Byte[] sendData = null;

				if (reqstring != null)
				{
					string sendString = string.Empty;
					sendString = reqstring;

					// Null, empty or "UTF-8" selects UTF-8, and "EUC-KR" selects EUC-KR; any other
					// value falls back to ks_c_5601-1987, whatever name was passed.
					if (string.IsNullOrEmpty(encode) || encode == "UTF-8")
					{
						sendData = Encoding.UTF8.GetBytes(sendString);
						objRequest.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
					}
					else if (encode == "EUC-KR")
					{
						sendData = Encoding.GetEncoding("EUC-KR").GetBytes(sendString);
						objRequest.ContentType = "application/x-www-form-urlencoded; charset=EUC-KR";
					}
					else
					{
						sendData = Encoding.GetEncoding("ks_c_5601-1987").GetBytes(sendString);
						objRequest.ContentType = "application/x-www-form-urlencoded; charset=ks_c_5601-1987";
					}

					// 파라미터 입력
					objRequest.ContentLength = sendData.Length;
					sendStream = objRequest.GetRequestStream();
					sendStream.Write(sendData, 0, sendData.Length);
				}
				else
				{
					// A null reqstring still sends a POST, with an empty body and Content-Length
					// 0.
					objRequest.ContentLength = 0;
					sendStream = objRequest.GetRequestStream();
				}

				sendStream.Flush();
				sendStream.Close();

				// 송신 후 응답을 읽어 들입니다

				HttpWebResponse objResponse = (HttpWebResponse)objRequest.GetResponse();
				// The response is decoded with the encoding named by encode, or UTF-8 when it is
				// empty.
				StreamReader objReader = new StreamReader(objResponse.GetResponseStream(), string.IsNullOrEmpty(encode) ? System.Text.Encoding.UTF8 : System.Text.Encoding.GetEncoding(encode));
				result = objReader.ReadToEnd();

				objReader.Close();
				objResponse.Close();
			}
			catch (System.Net.WebException e)
			{
				result = "";
				if (e.Response is System.Net.HttpWebResponse)
				{
					// An error response carries its status code, e.g. 404; a timeout or a failed
					// connection has no response, so -1 is used.
					errcode = (int)((HttpWebResponse)e.Response).StatusCode;
				}
				else
				{
					errcode = -1;
				}
				e.Response?.Close();
			}
			return result;
		}

		//WpfPopup CallCmd
		public static string RequestCmdSSO(string msg, int iPort)
		{
			// The server's answer, or "9999" when the POST fails.
			string cmdResult = "9999";
			try
			{
				// POSTs msg to the local /callCmd endpoint; the reply replaces "9999" only when
				// GetHttpPOST left errcode at 0.
				string url = string.Format(@"http://127.0.0.1:{0}/callCmd", iPort);
				string encode = "UTF-8";
				int errcode = 0;

				var result = GetHttpPOST(msg, url, encode, ref errcode);
				if (errcode == 0) cmdResult = result;

			}
			catch (Exception e)
			{
				string sErr = e.ToString();
			}
			return cmdResult;
		}


		


		/// <summary>
		/// Converts two hex digits per byte, so "0aFF" gives {0x0A, 0xFF}; an odd-length string
		/// throws on the last Substring.
		/// </summary>
		public static byte[] StringToByteArray(string hex)
		{
			int NumberChars = hex.Length;
			byte[] bytes = new byte[NumberChars / 2];
			for (int i = 0; i < NumberChars; i += 2)
				bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
			return bytes;
		}
		/// <summary>
		/// Returns "" on success or the exception text on failure; without bAppend the old file is
		/// deleted first, and WriteLine adds a line break after sData.
		/// </summary>
		public static string WriteFile(string sFilePath, string sData, bool bAppend)
		{
			string bRet = "";
			try
			{
				if (!bAppend)
				{
					if (File.Exists(sFilePath))
						File.Delete(sFilePath);
				}

				using (StreamWriter sw = new StreamWriter(sFilePath, bAppend))
				{
					sw.WriteLine(sData);
					sw.Close();
				}
			}
			catch(Exception e)
			{
				bRet = e.ToString();
			}
			return bRet;
		}
		/// <summary>
		/// A read failure also returns "", which callers cannot tell apart from an empty file.
		/// </summary>
		public static string ReadFile(string sFilePath)
		{
			try
			{
				string text = File.ReadAllText(sFilePath);
				return text;

			}catch(Exception e)
			{
				string sErr = e.ToString();
			}
			return "";
		}

		/// <summary>
		/// Returns the window handle as an int, 0 when no window has that title.
		/// </summary>
		public static int FindWindow(string sTitle)
		{
			IntPtr ptr = FindWindow(null, sTitle);
			return (int)ptr.ToInt64();
		}


		public static Dictionary<string, string> ParseSSOResult(string sVal)
		{
			Dictionary<string, string> mapRet = new Dictionary<string, string>();


			string strRet = sVal.Replace("{", "");
			strRet = strRet.Replace("}", "");
			strRet = strRet.Replace("\"", "");

			
			var mapVal = strRet.Split(',');
			for (int i = 0; i < mapVal.Length; i++)
			{
				var mapToken = mapVal[i].Split(':');
				if (mapToken.Length > 1)
				{
					mapRet[mapToken[0]] = mapToken[1];
				}
			}

			return mapRet;
		}
		/// <summary>
		/// A missing path does nothing; a locked file makes Directory.Delete throw, and that
		/// exception is not caught here.
		/// </summary>
		public static void DeleteDirectory(string sRootPath)
		{
			if (Directory.Exists(sRootPath))
			{
				DirectoryInfo di = new DirectoryInfo(sRootPath);

				foreach (DirectoryInfo subDir in di.GetDirectories())
					Directory.Delete(subDir.FullName, true);

				Directory.Delete(sRootPath, true);
			}	
		}

		/// <summary>
		/// Default mask 0x1 | 0x4 = 0x5, so LV_INF and LV_DBG messages are dropped; nothing in this
		/// class changes it.
		/// </summary>
		private static int m_nLogLevel = (LV_ERR | LV_WRN);

		//log
		public static void InitLog(string sFileName)
		{
			Log = new LogHelper(sFileName);
		}


		/// <summary>
		/// Routes by exact value, so a combined level such as LV_ERR | LV_WRN, like LV_INF, goes to
		/// Log_Info; formatting and writer exceptions are swallowed.
		/// </summary>
		public static void WriteLog(int nLogLevel, string strformat, params object[] args)
		{
			if (Log == null) return;

			try
			{
				if ((m_nLogLevel & nLogLevel) == 0)
					return;

				var sText = string.Format(strformat, args);


				if (nLogLevel == LV_ALL)
				{
					Log.Log_Trace(sText);
				}
				else if (nLogLevel == LV_ERR)
				{
					Log.Log_Exception(sText);
				}
				else if (nLogLevel == LV_DBG)
				{
					Log.Log_Debug(sText);
				}
				else if (nLogLevel == LV_WRN)
				{
					Log.Log_Warnning(sText);
				}
				else
				{
					Log.Log_Info(sText);
				}
			}
			catch (Exception e)
			{
				string err = e.ToString();
			}
		}
		public static string LogPos(string sTitle, [CallerMemberName] string callername = "", [CallerFilePath] string callerfile = "", [CallerLineNumber] int lineNum = 0)
		{
			string fileName = callerfile;
			// 절대 경로를 배제한 파일명 처리
			int path = fileName.LastIndexOf('\\');
			if (path != -1)
				fileName = fileName.Substring(path + 1, fileName.Length - (path + 1));

			var ret = String.Format("[{0}][{1} - {2}ln - {3}]", sTitle, fileName, lineNum, callername);
			return ret;
		}


		/// <summary>
		/// Logs only for the first process killed; if Kill throws, the exception propagates and any
		/// later processes are left running.
		/// </summary>
		public static void KillProcessAll(string sName)
		{
			var processes = Process.GetProcessesByName(sName);
			for (int i = 0; i < processes.Length; i++)
			{
				processes[i].Kill();
				if (i == 0)
					WriteLog(LV_ALL, "{0} KillProcessAll {1}", Func.LogPos("AMService", "KillProcessAll"), sName);
			}
		}


		


#region 업데이트 HTTP통신 전송

		/// <summary>
		/// Hand-off through the registry: the URL in AHP0 and the JSON body in AHP1 are read, then
		/// cleared, so each request is consumed once even when it fails. On HTTP 200 the session
		/// cookie is saved, code and body go back to AHP0/AHP1, AHP is set to 1 and htd.bFinish is
		/// set. Any failure is only logged, leaving the cleared values and bFinish unchanged.
		/// </summary>
		public static async System.Threading.Tasks.Task AAMttpPost(HttpThreadData htd)
		{
			Func.InitLog("AAMUpdate");
			string code = "0";
			string result = "";

			ModifyRegistry reg = new ModifyRegistry();

			try
			{
				var sLang = reg.Read("InstallerLanguage", "");
				var sUrl = reg.Read("AHP0", "");
				var sParam = reg.Read("AHP1", "");
				reg.Write("AHP0", "0");
				reg.Write("AHP1", "");

				if (sUrl != "")
				{
					Func.WriteLog(Func.LV_ALL, "{0} AAMttpPost {1}", Func.LogPos("AAMUpdate", "AAMttpPost"), sParam);

					HttpContent content = new StringContent(sParam, System.Text.Encoding.UTF8, "application/json");
					Uri uri = new Uri(sUrl);

					var sLastCookie = reg.Read("LastCookie", "");
					reg.Write("LastCookie", ""); //마지막 쿠키 값 초기화
					Func.WriteLog(Func.LV_ALL, "{0} AAMttpPost send cookie {1}", Func.LogPos("AAMUpdate", "AAMttpPost"), sLastCookie != "" ? "present" : "none");

					CookieContainer cookieContainer = new CookieContainer();
					HttpClientHandler handler = new HttpClientHandler();
					handler.UseCookies = true;

					if (sLastCookie != "")
					{
						// The stored cookie has the form "name=value"; only the first two
						// '='-separated parts are used, so a value containing '=' is cut short.
						var arCookie = sLastCookie.Split('=');
						cookieContainer.Add(uri, new Cookie(arCookie[0], arCookie[1]));
					}
					handler.CookieContainer = cookieContainer;

					using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient(handler))
					{
						client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

						// The language value "1042" selects ko-KR; every other value, including an
						// empty one, sends en-US.
						if (sLang == "1042")
							client.DefaultRequestHeaders.AcceptLanguage.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue("ko-KR"));
						else
							client.DefaultRequestHeaders.AcceptLanguage.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue("en-US"));

						var cts = new System.Threading.CancellationTokenSource();
						// After 10 seconds the token cancels PostAsync, which throws into the
						// outer catch.
						cts.CancelAfter(TimeSpan.FromSeconds(10));

						Func.WriteLog(Func.LV_ALL, "{0} AAMttpPost PostAsync 0 =====", Func.LogPos("AAMUpdate", "AAMttpPost"));
						var response = await client.PostAsync(uri, content, cts.Token);
						Func.WriteLog(Func.LV_ALL, "{0} AAMttpPost PostAsync 1 =====", Func.LogPos("AAMUpdate", "AAMttpPost"));
						// A non-2xx status throws here; a 2xx status other than 200 skips the
						// block below, so nothing is written back and bFinish stays false.
						response.EnsureSuccessStatusCode();


						var ret = (int)response.StatusCode;
						code = ret.ToString();
						Func.WriteLog(Func.LV_ALL, "{0} AAMttpPost StatusCode {1}", Func.LogPos("AAMUpdate", "AAMttpPost"), code);
						Func.WriteLog(Func.LV_ALL, "{0} AAMttpPost response => {1}", Func.LogPos("AAMUpdate", "AAMttpPost"), response.ToString());
						if (ret == 200)
						{
							Func.WriteLog(Func.LV_ALL, "{0} AAMttpPost PostAsync 2 =====", Func.LogPos("AAMUpdate", "AAMttpPost"));

							CookieCollection cookies = cookieContainer.GetCookies(uri);
							foreach (Cookie cookie in cookies)
							{
								if (cookie.Name == "JSESSIONID" || cookie.Name == "JSESSIONID_BDP")
								{
									// Stored under the name JSESSIONID even when the matching
									// cookie was JSESSIONID_BDP, so the next request sends it
									// under that name.
									string last_cookie = "JSESSIONID=" + cookie.Value;
									reg.Write("LastCookie", last_cookie);
									Func.WriteLog(Func.LV_ALL, "{0} AAMttpPost recv cookie {1}", Func.LogPos("AAMUpdate", "AAMttpPost"), cookie.Name);
									break;
								}
							}

							Func.WriteLog(Func.LV_ALL, "{0} AAMttpPost PostAsync 3 =====", Func.LogPos("AAMUpdate", "AAMttpPost"));
							try
							{
								result = await response.Content.ReadAsStringAsync();
							}
							catch (Exception ee)
							{
								Func.WriteLog(Func.LV_ALL, "{0} ReadAsStringAsync {1}", Func.LogPos("AAMUpdate", "AAMttpPost"), ee.ToString());
								// If reading the body fails, code is reset to "0", yet the results
								// are still written with an empty body and AHP is still set to 1.
								code = "0";
							}

							Func.WriteLog(Func.LV_ALL, "{0} AAMttpPost {1}", Func.LogPos("AAMUpdate", "AAMttpPost"), result);

							reg.Write("AHP0", code);
							reg.Write("AHP1", result);
							reg.Write("AHP", 1, Microsoft.Win32.RegistryValueKind.DWord);

							htd.bFinish = true;
						}
					}
					Func.WriteLog(Func.LV_ALL, "{0} AAMttpPost PostAsync 4 =====", Func.LogPos("AAMUpdate", "AAMttpPost"));
				}
			}
			catch (Exception e)
			{
				string sErr = e.ToString();
				Func.WriteLog(Func.LV_ALL, "{0} AAMttpPost exception => {1}", Func.LogPos("AAMUpdate", "AAMttpPost"), sErr);
			}
		}
#endregion

	}
}
