/*
 * Uses a ProcessMO model as the data context, starts it with a process number and OnProcess as its
 * callback, and sets the title from the process ID the model then reports. When the model reports
 * OK or Cancel, the window passes the result to the caller's delegate for a message box, then
 * closes. It also shuts the application down with exit code 1 when the command-execute flag is
 * set.
 */
using AAMCSLibrary;
using System;
using System.Windows;
using System.Windows.Controls;

namespace AAMAgent.Windows
{
    /// <summary>
    /// LogonProcessWin.xaml の相互作用ロジック
    /// </summary>
    public partial class LogonProcessWin : System.Windows.Window
    {
        private Common.MessageBoxDelegate m_MessageBoxDelegate = null;
        private ProcessMO m_ProcessMO;

        public LogonProcessWin(int iProcess, int iWidth, int iHeight, bool bTopMost = true, Common.MessageBoxDelegate msgDele = null)
        {
            InitializeComponent();
            Topmost = bTopMost;

            // エラー発生時のメッセージデリゲート設定
            m_MessageBoxDelegate = msgDele;

            // モデルクラスのインスタンス生成
            m_ProcessMO = new ProcessMO();

            // データバインド
            DataContext = m_ProcessMO;

            // プロセス実行
            m_ProcessMO.Start(iProcess, OnProcess);

            // The ID is read after Start, so the title follows the ID the model holds at that
            // point; any other ID leaves the title unchanged.
            switch (m_ProcessMO.p_iProcessID)
            {
                case ProcessID.APPROVE_AUTH: Title = "AAMAgent_LogonProcessWin"; break;
                case ProcessID.FINGERPRINT: Title = "AAMAgent_FingerPrintWin"; break;
                case ProcessID.MESSAGE_BOX: Title = "AAMAgent_MessageBoxWin"; break;
            }

            // タイトルロゴ
            Common.SetWindowAndTitleLogo(this, imgTitleLogo);

            Height = iHeight;
            Width = iWidth;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            Loaded += (s, e) =>
            {

            };

        }

        private void OnProcess(String sParam)
        {
            // Any other string from the model is ignored and the window stays open.
            if (sParam == "OK" || sParam == "Cancel")
            {
                // Only the message box passes its result back to the caller's delegate, and it does so
                // before the window closes.
                if (m_ProcessMO.p_iProcessID == ProcessID.MESSAGE_BOX)
                    m_MessageBoxDelegate?.Invoke(sParam);

                Close();
                // サイレントパラメータ付き起動のとき、キャンセルなどでプロセス完了したら、ApplicationShutdown
                if (Common.g_bCommandExecute == true)
                {
                    System.Windows.Application.Current.Shutdown(1);
                }
            }
        }
    }
}
