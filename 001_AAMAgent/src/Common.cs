using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using AAMAgent.Windows;
using AAMCSLibrary;
using System.Windows;
using System.Windows.Media;
using System.Globalization;

namespace AAMAgent
{
    public class Common
    {
        public const int LOG_ERROR = 1;
        public const int LOG_INFO = 4;

        public delegate void AppDelegate(int iType, object obj);
        public static AppDelegate g_AppDelegate = null;

        public delegate void ProcessDelegate(string sParam);

        public delegate void MessageBoxDelegate(string sParam);
        public static Dictionary<string, object> g_dicMessagBoxParam = new Dictionary<string, object>();

        public static AAMPush g_push0 = null;
        public static AAMPush g_push1 = null;

        public delegate void MessageDelegate(string sTitle, string sMsg, string sUrl);
        public static MessageDelegate g_MessageDelegate = null;

        public static StringModel g_sm = new StringModel();

        public static int g_iScreenWidth = 0;
        public static int g_iScreenHeight = 0;



        public static string g_IniFile = "c:/AutoPasswordAccessManager/aam.ini";
        public static string g_sPushServerIP = "";
        public static bool g_bCommandExecute = false;

        public static bool g_bFingerprintRegisterd = false;

        public static void Init(string sLang)
        {
            // Width is the full primary screen, but height is only the work area, so the taskbar
            // is left out of the usable height.
            g_iScreenWidth = (int)SystemParameters.PrimaryScreenWidth;
            g_iScreenHeight = (int)SystemParameters.WorkArea.Height;


            // The OS culture only sets the default; a non-empty sLang, or otherwise the installer
            // language in the registry, overrides it.
            string sCul = CultureInfo.CurrentCulture.Name.ToLower();
            // Any culture name containing "ko" counts as Korean; every other culture falls back to
            // English.
            if (sCul.Contains("ko"))
            {
                sCul = "ko";
            }
            else
            {
                sCul = "en";
            }

            if (sLang != "")
            {
                // Only "1042" selects Korean; any other non-empty value selects English.
                if(sLang == "1042")
                {
                    sCul = "ko";
                }
                else
                {
                    sCul = "en";
                }
                
            }
            else
            {
                // A failed registry read is swallowed, so the culture-based choice stands.
                try
                {
                    ModifyRegistry reg = new ModifyRegistry();
                    sLang = reg.Read("InstallerLanguage", "");
                    if (sLang == "1042")
                    {
                        sCul = "ko";
                    }
                    else
                    {
                        sCul = "en";
                    }
                }
                catch (Exception) { }
            }

            // StringModel.Init already runs PostInit, so this call loads the string resource a
            // second time; the same keys are simply written again.
            g_sm.Init(sCul);
            g_sm.PostInit();
        }

        public static void InitPush()
        {
            g_push0 = new AAMPush();
            g_push1 = new AAMPush();
        }

        /// <summary>
        /// Writes the address under section AAMAgent, key PushServerIP, in g_IniFile.
        /// </summary>
        public static void SavePushServerIP(string sIP)
        {
            IniFile iniFile = new IniFile();
            iniFile.Load(g_IniFile, false);
            iniFile["AAMAgent"]["PushServerIP"] = sIP;

            // FileMode.Create replaces the whole file, so other sections survive only if Load read
            // them in.
            iniFile.Save(g_IniFile, System.IO.FileMode.Create);
        }

        public static void SetWindowAndTitleIcon(Window win, Image img)
        {
            // The same image is used for the window icon and for the title-bar Image control.
            ImageSource imgSource = new ImageSourceConverter().ConvertFromString(@"pack://application:,,,/AAMAgent;component/Resource/Icon/aam.ico") as ImageSource;   // 작업 표시줄, Alt+Tab 아이콘
            win.Icon = imgSource;
            img.Source = imgSource;
        }

        public static void SetWindowAndTitleLogo(Window win, Image img)
        {
            ImageSource imgSource = new ImageSourceConverter().ConvertFromString(@"pack://application:,,,/AAMAgent;component/Resource/Image/accessmanager_logo.bmp") as ImageSource;   // 작업 표시줄, Alt+Tab 아이콘
            win.Icon = imgSource;
            img.Source = imgSource;
        }

        /// <summary>
        /// Hands the parameters over through the static g_dicMessagBoxParam, which ProcessMO reads
        /// when the window builds its content. Opening a second box before the first reads it would
        /// overwrite them.
        /// </summary>
        public static void ShowMessageBox(int iWidth, int iHeight, string sMsg, bool bOK, bool bCancel = false, MessageBoxDelegate msgDele = null)
        {
            // Clear first so no keys are left over from an earlier box.
            g_dicMessagBoxParam.Clear();
            g_dicMessagBoxParam[STR.MSG] = sMsg;
            g_dicMessagBoxParam[STR.OK] = bOK;
            g_dicMessagBoxParam[STR.CANCEL] = bCancel;
            LogonProcessWin Window1 = new LogonProcessWin(ProcessID.MESSAGE_BOX, iWidth, iHeight, true, msgDele);
            Window1.Show();
        }
    }
}
