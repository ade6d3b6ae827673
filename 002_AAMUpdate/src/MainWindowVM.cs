using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using AAMCSLibrary;

namespace AAMUpdate
{
    /// <summary>
    /// View model of MainWindow: the Def.P_MAIN_* mode, the Def.P_SUB_* step shown and its text.
    /// </summary>
    class MainWindowVM : PropertyChangedBase
    {
        public const string UNINSTALL_EXE = Func.AAM_INST_DIR + "UnInstall.exe";
        public const int UPDATE_PORT = 54545;
        private const int FRAME_LEN = 32;

        private static readonly Dictionary<int, string> m_dicSubText = new Dictionary<int, string>
        {
            { Def.P_SUB_START, "しばらくお待ちください" },
            { Def.P_SUB_UPDATE_PROCESSING, "ダウンロード中" },
            { Def.P_SUB_UPDATE_FINISHED, "完了しました" },
            { Def.P_SUB_UPDATE_ERR_NOSETUP, "更新データが取得できませんでした" },
            { Def.P_SUB_UPDATE_ERR_EXTRACT, "更新データが展開できませんでした" },
            { Def.P_SUB_UPDATE_ERR_COPY, "更新データが配置できませんでした" },
            { Def.P_SUB_UNINSTALL_ERR_SSO, "AAM/ASのアンインストールが出来ませんでした" },
            { Def.P_SUB_UNINSTALL_ERR_PASSCOMPLEXITY, "規定の文字列が取得できず、処理を継続できません" },
            { Def.P_SUB_UNINSTALL_ERR_WRONGPASSWORD, "パスワードが正しくありません" },
            { Def.P_SUB_UNINSTALL_DELETESERVICE, "サービスをアンインストールしています" },
            { Def.P_SUB_UNINSTALL_FINISHED, "完了しました" },
        };

        public int p_iMainPos
        {
            get { return GetValue(() => p_iMainPos); }
            set { SetValue(() => p_iMainPos, value); }
        }

        public int p_iSubPos
        {
            get { return GetValue(() => p_iSubPos); }
            set
            {
                SetValue(() => p_iSubPos, value);
                string sText;
                p_sSubText = m_dicSubText.TryGetValue(value, out sText) ? sText : "";
            }
        }

        public string p_sSubText
        {
            get { return GetValue(() => p_sSubText); }
            set { SetValue(() => p_sSubText, value); }
        }

        public bool p_bShowExecute
        {
            get { return GetValue(() => p_bShowExecute); }
            set { SetValue(() => p_bShowExecute, value); }
        }

        public MainWindowVM()
        {
            // No step yet (P_SUB_START is 0, the default): nothing is shown until a step begins.
            p_iSubPos = -1;
        }

        public void Init(MainWindow win)
        {
            SetMode(Common.g_cmd);
        }

        /// <summary>
        /// Shows the 【実行】 button in update mode, and in uninstall mode when the uninstaller exists.
        /// </summary>
        public void SetMode(int iMainPos)
        {
            p_iMainPos = iMainPos;
            if (p_iMainPos == Def.P_SHOW_EXECUTE_UNINSTALL)
            {
                // アンインストーラーが存在する場合のみボタンを表示
                p_bShowExecute = File.Exists(UNINSTALL_EXE);
            }
            else
            {
                p_bShowExecute = p_iMainPos == Def.P_MAIN_UPDATE;
            }
        }

        /// <summary>
        /// 【実行】: runs the update or the uninstaller off the UI thread.
        /// </summary>
        public Task OnClick(object obj)
        {
            if (p_iMainPos == Def.P_MAIN_UPDATE)
            {
                p_bShowExecute = false;
                return Task.Run(() => RunUpdate());
            }
            if (p_iMainPos == Def.P_SHOW_EXECUTE_UNINSTALL)
            {
                p_bShowExecute = false;
                return Task.Run(() => RunUninstall());
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// The installer's progress code (WM_INSTALL_MSG lParam) is the step to show.
        /// </summary>
        public void PutInstallMsg(int iCode)
        {
            p_iSubPos = iCode;
        }

        /// <summary>
        /// Handshake with AAMUpdateService: "start_update", answered "start_ok", then "update_ok" or
        /// "update_nk", each in a zero-padded frame of 32 bytes.
        /// </summary>
        private void RunUpdate()
        {
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", UPDATE_PORT))
                {
                    NetworkStream stream = client.GetStream();
                    byte[] frame = new byte[FRAME_LEN];
                    Encoding.ASCII.GetBytes("start_update").CopyTo(frame, 0);
                    stream.Write(frame, 0, frame.Length);
                    p_iSubPos = Def.P_SUB_START;

                    if (ReadFrame(stream) != "start_ok")
                    {
                        p_iSubPos = Def.P_SUB_UPDATE_ERR_NOSETUP;
                        return;
                    }
                    p_iSubPos = Def.P_SUB_UPDATE_PROCESSING;

                    p_iSubPos = ReadFrame(stream) == "update_ok" ? Def.P_SUB_UPDATE_FINISHED : Def.P_SUB_UPDATE_ERR_COPY;
                }
            }
            catch (Exception ex)
            {
                Func.WriteLog(Func.LV_ERR, "{0} RunUpdate {1}", Func.LogPos("AAMUpdate"), ex.ToString());
                p_iSubPos = Def.P_SUB_UPDATE_ERR_NOSETUP;
            }
        }

        private static string ReadFrame(NetworkStream stream)
        {
            byte[] frame = new byte[FRAME_LEN];
            int iRead = 0;
            int n;
            while (iRead < FRAME_LEN && (n = stream.Read(frame, iRead, FRAME_LEN - iRead)) > 0)
            {
                iRead += n;
            }
            return Encoding.ASCII.GetString(frame, 0, iRead).TrimEnd('\0');
        }

        private void RunUninstall()
        {
            try
            {
                p_iSubPos = Def.P_SUB_UNINSTALL_DELETESERVICE;
                using (Process proc = Process.Start(new ProcessStartInfo(UNINSTALL_EXE) { UseShellExecute = false }))
                {
                    proc.WaitForExit();
                }
                p_iSubPos = Def.P_SUB_UNINSTALL_FINISHED;
            }
            catch (Exception ex)
            {
                Func.WriteLog(Func.LV_ERR, "{0} RunUninstall {1}", Func.LogPos("AAMUpdate"), ex.ToString());
                p_iSubPos = Def.P_SUB_UNINSTALL_ERR_SSO;
            }
        }
    }
}
