using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace AAMCSLibrary
{
    public class LogHelper
    {
        /// <summary>
        /// Declaration order is the severity order: LogWrite drops a message whose type sorts below
        /// UsingLogLevel.
        /// </summary>
        public enum LogType
        {
            Trace,
            Debug,
            Info,
            Warnning,
            Error,
            Exception,
            Critical
        }

        /// <summary>
        /// Defaults to Trace, the first member, so every type is written until SetLogLevel is
        /// called.
        /// </summary>
        public LogType UsingLogLevel { get; set; }
        private string m_sFileName;

        public LogHelper(string sFileName)
        {
            m_sFileName = sFileName;
        }

        /// <summary>
        /// 로그레벨을 세팅한다.
        /// LogHelper 사용 전 LogHelper.LogLevel을 설정하여 해당 레벨 이상의 로그만 쓰여지도록 한다.
        /// </summary>
        public void SetLogLevel(string level)
        {
            // Case-insensitive. The spelling must be "WARNNING" as in the enum, and any unknown
            // name falls back to Info. A null level throws.
            switch (level.ToUpper())
            {
                case "TRACE":
                    UsingLogLevel = LogType.Trace;
                    break;
                case "DEBUG":
                    UsingLogLevel = LogType.Debug;
                    break;
                case "INFO":
                    UsingLogLevel = LogType.Info;
                    break;
                case "WARNNING":
                    UsingLogLevel = LogType.Warnning;
                    break;
                case "ERROR":
                    UsingLogLevel = LogType.Error;
                    break;
                case "EXCEPTION":
                    UsingLogLevel = LogType.Exception;
                    break;
                case "CRITICAL":
                    UsingLogLevel = LogType.Critical;
                    break;
                default:
                    UsingLogLevel = LogType.Info;
                    break;
            }
        }

        /// <summary>
        /// Trace 레벨의 로그를 텍스트로 기록한다.
        /// </summary>
        /// <param name="logMsg">로그 메시지</param>
        /// <param name="memberName">LogHelper를 호출한 클래스의 함수명</param>
        /// <param name="lineNumber">LogHelper를 호출한 클래스의 라인 넘버</param>
        /// <param name="filePath">LogHelper를 호출한 클래스의 경로</param> 	
        public void Log_Trace(string logMsg, [CallerMemberName]string memberName = "", [CallerLineNumber]int lineNumber = 0, [CallerFilePath]string filePath = "")
        {
            LogWrite(LogType.Trace, logMsg, memberName, lineNumber, filePath);
        }

        /// <summary>
        /// Debug 레벨의 로그를 텍스트로 기록한다.
        /// </summary>
        /// <param name="logMsg">로그 메시지</param>
        /// <param name="memberName">LogHelper를 호출한 클래스의 함수명</param>
        /// <param name="lineNumber">LogHelper를 호출한 클래스의 라인 넘버</param>
        /// <param name="filePath">LogHelper를 호출한 클래스의 경로</param> 	
        public void Log_Debug(string logMsg, [CallerMemberName]string memberName = "", [CallerLineNumber]int lineNumber = 0, [CallerFilePath]string filePath = "")
        {
            LogWrite(LogType.Debug, logMsg, memberName, lineNumber, filePath);
        }

        /// <summary>
        /// Info 레벨의 로그를 텍스트로 기록한다.
        /// </summary>
        /// <param name="logMsg">로그 메시지</param>
        /// <param name="memberName">LogHelper를 호출한 클래스의 함수명</param>
        /// <param name="lineNumber">LogHelper를 호출한 클래스의 라인 넘버</param>
        /// <param name="filePath">LogHelper를 호출한 클래스의 경로</param> 	
        public void Log_Info(string logMsg, [CallerMemberName]string memberName = "", [CallerLineNumber]int lineNumber = 0, [CallerFilePath]string filePath = "")
        {
            LogWrite(LogType.Info, logMsg, memberName, lineNumber, filePath);
        }

        /// <summary>
        /// Warnning 레벨의 로그를 텍스트로 기록한다.
        /// </summary>
        /// <param name="logMsg">로그 메시지</param>
        /// <param name="memberName">LogHelper를 호출한 클래스의 함수명</param>
        /// <param name="lineNumber">LogHelper를 호출한 클래스의 라인 넘버</param>
        /// <param name="filePath">LogHelper를 호출한 클래스의 경로</param> 	
        public void Log_Warnning(string logMsg, [CallerMemberName]string memberName = "", [CallerLineNumber]int lineNumber = 0, [CallerFilePath]string filePath = "")
        {
            LogWrite(LogType.Warnning, logMsg, memberName, lineNumber, filePath);
        }

        /// <summary>
        /// Error 레벨의 로그를 텍스트로 기록한다.
        /// </summary>
        /// <param name="logMsg">로그 메시지</param>
        /// <param name="memberName">LogHelper를 호출한 클래스의 함수명</param>
        /// <param name="lineNumber">LogHelper를 호출한 클래스의 라인 넘버</param>
        /// <param name="filePath">LogHelper를 호출한 클래스의 경로</param> 	
        public void Log_Error(string logMsg, [CallerMemberName]string memberName = "", [CallerLineNumber]int lineNumber = 0, [CallerFilePath]string filePath = "")
        {
            LogWrite(LogType.Error, logMsg, memberName, lineNumber, filePath);
        }

        /// <summary>
        /// Exception 레벨의 로그를 텍스트로 기록한다.
        /// </summary>
        /// <param name="logMsg">로그 메시지</param>
        /// <param name="memberName">LogHelper를 호출한 클래스의 함수명</param>
        /// <param name="lineNumber">LogHelper를 호출한 클래스의 라인 넘버</param>
        /// <param name="filePath">LogHelper를 호출한 클래스의 경로</param> 	
        public void Log_Exception(string logMsg, [CallerMemberName]string memberName = "", [CallerLineNumber]int lineNumber = 0, [CallerFilePath]string filePath = "")
        {
            LogWrite(LogType.Exception, logMsg, memberName, lineNumber, filePath);
        }

        /// <summary>
        /// Critical 레벨의 로그를 텍스트로 기록한다.
        /// </summary>
        /// <param name="logMsg">로그 메시지</param>
        /// <param name="memberName">LogHelper를 호출한 클래스의 함수명</param>
        /// <param name="lineNumber">LogHelper를 호출한 클래스의 라인 넘버</param>
        /// <param name="filePath">LogHelper를 호출한 클래스의 경로</param> 	
        public void Log_Critical(string logMsg, [CallerMemberName]string memberName = "", [CallerLineNumber]int lineNumber = 0, [CallerFilePath]string filePath = "")
        {
            LogWrite(LogType.Critical, logMsg, memberName, lineNumber, filePath);
        }

        /// <summary>
        /// 메시지 형식대로 출력물을 생성하는 함수로서 파일에 쓰여지는 로그에 대하여 실제로 동작하는 메소드이다.
        /// </summary>
        /// <param name="logType">로그에 대한 타입</param>
        /// <param name="logMsg">로그에 대한 메시지</param>
        /// <param name="memberName">LogHelper가 호출될 당시의 멤버 함수명</param>
        /// <param name="lineNumber">LogHelper가 호출될 당시의 라인 넘버</param>
        /// <param name="filePath">LogHelper가 호출될 당시의 파일 경로</param>
        public void LogWrite(LogType logType, string logMsg, [CallerMemberName]string memberName = "", [CallerLineNumber]int lineNumber = 0, [CallerFilePath]string filePath = "")
        {
            // With UsingLogLevel at Warnning, Info and Debug messages return here, while Warnning,
            // Error, Exception and Critical are written.
            if (UsingLogLevel > logType)
            {
                return;
            }
            string envpath = @Environment.ExpandEnvironmentVariables("%PROGRAMDATA%");
            string dir = string.Format(@"{0}\AutoPassword Access Manager\Log\{1}", envpath, DateTime.Today.ToString("yyyyMM"));
            string path = string.Format(@"{0}\{1}_{2}.log", dir, m_sFileName, DateTime.Today.ToString("yyyyMMdd"));
            // The month folder is created on demand, so the first message of a new month starts a
            // new folder and the first message of a new day starts a new file.
            DirectoryInfo di = new DirectoryInfo(dir);
            FileInfo fi = new FileInfo(path);

            // Any failure, such as the file being held by another writer, is swallowed and the
            // message is lost. There is no locking between writers.
            try
            {
                if (di.Exists == false)
                {
                    Directory.CreateDirectory(dir);
                }

                string logLevel = logType.ToString();

                string logMessage = string.Empty;

                // The full source path is written at Debug or Trace level and for every Exception
                // message; otherwise only the file name is written.
                if ((UsingLogLevel == LogType.Debug) || (UsingLogLevel == LogType.Trace) || (logType == LogType.Exception))
                {
                    logMessage = string.Format("[{0}] : <{1,-5}> [{2}-{3}({4})] - {5}", GetDateTime(), logLevel, memberName, filePath, lineNumber, logMsg);
                }
                else
                {
                    logMessage = string.Format("[{0}] : <{1,-5}> [{2}-{3}({4})] - {5}", GetDateTime(), logLevel, memberName, Path.GetFileName(filePath), lineNumber, logMsg);
                }

                // Both branches end by appending one line. StreamWriter(path) would truncate, but
                // it runs only when the file did not exist.
                if (fi.Exists == false)
                {
                    using (StreamWriter sw = new StreamWriter(path))
                    {
                        sw.WriteLine(logMessage);
                        sw.Close();
                    }
                }
                else
                {
                    using (StreamWriter sw = File.AppendText(path))
                    {
                        sw.WriteLine(logMessage);
                        sw.Close();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 현재 시간을 문자열 형태로 반환하는 메소드이다.
        /// </summary>
        /// <returns>시간 문자열</returns>
        public string GetDateTime()
        {
            // DateTime.ToString() follows the current culture. Milliseconds are appended padded to
            // three digits, so 7 ms gives ":007".
            DateTime dtNow = DateTime.Now;
            return dtNow.ToString() + ":" + dtNow.Millisecond.ToString("000");
        }
    }
}
