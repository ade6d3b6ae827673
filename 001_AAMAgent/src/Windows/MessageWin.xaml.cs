/*
 * Shows a notification window in the bottom-right corner of the screen, filled from a four-item
 * list: title, pipe-separated message, URL and receive time. The URL can be opened in the default
 * browser only when it is an absolute http or https URI, or it can be copied to the clipboard. It
 * can also be passed, with the whole list, to the shared application delegate with code 100 when
 * the WebView check file reads non-empty, which also closes the window. ResetInfo replaces the
 * list and refills the same controls.
 */
using AAMCSLibrary;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace AAMAgent.Windows
{
    /// <summary>
    /// MessageWin.xaml の相互作用ロジック
    /// </summary>
    public partial class MessageWin : Window
    {
        private List<string> m_list;
        private string m_sURL = "";

        public MessageWin(List<string> list)
        {
            InitializeComponent();
            m_list = list;

            // タイトルアイコン
            Common.SetWindowAndTitleIcon(this, imgTitleIcon);

            Loaded += (s, e) =>
            {
                MessageWin window = (MessageWin)s;

                // Screen size minus window size puts the window's bottom-right corner at the
                // screen's bottom-right; for example, a 1920x1080 screen and a 400x200 window give
                // Left 1520 and Top 880.
                window.Top = Common.g_iScreenHeight - Height;
                window.Left = Common.g_iScreenWidth - Width;

                // The list must hold at least four entries, and this indexing sits outside
                // ShowMessage's try block.
                ShowMessage(list[0], list[1], list[2], list[3]);
            };
        }

        /* 右下メッセージ表示内容設定 */
        private void ShowMessage(string sTitle, string sMsg, string sUrl, string sRecvTime)
        {
            try
            {
                // タイトル
                tbTitle.Text = sTitle;

                // メッセージ
                tbMsg.Inlines.Clear();
                // The message needs at least two '|' separators to give three lines, and parts
                // after the third are dropped; with fewer, the exception is logged and the later
                // fields stay unset.
                string[] strMsg = sMsg.Split('|');
                tbMsg.Inlines.Add(strMsg[0].Trim());
                tbMsg.Inlines.Add("\n");
                tbMsg.Inlines.Add(strMsg[1].Trim());
                tbMsg.Inlines.Add("\n");
                tbMsg.Inlines.Add(strMsg[2].Trim());
                m_sURL = sUrl;

                // URL
                btGoto.Content = Common.g_sm.p_sGoto;
                // An empty URL disables the Go button, while any non-empty URL enables it even if
                // IsValidUri later rejects it.
                if (sUrl != "")
                {
                    btGoto.IsEnabled = true;
                    tbMsg.Inlines.Add("\n\n");
                    tbGoto.Text = Common.g_sm.p_sPleaseClickApprovalURL;
                }
                else
                {
                    btGoto.IsEnabled = false;
                    tbGoto.Text = "";
                }
                //　受信時間もあってもよいと思います
                tbTime.Text = sRecvTime.Trim();
            }
            catch (Exception ex)
            {
                String sErrInfo = ex.ToString();
                Func.WriteLog(Common.LOG_ERROR, "{0} ShowMessage {1}", Func.LogPos("aamagent", "ShowMessage"), sErrInfo);
            }
        }

        private bool IsValidUri(string uri)
        {
            // URI が形式的に正しいかどうかを確認
            if (!Uri.IsWellFormedUriString(uri, UriKind.Absolute))
            {
                return false;
            }

            // URI が有効か確認
            if (!Uri.TryCreate(uri, UriKind.Absolute, out Uri validUri))
            {
                return false;
            }

            // スキームが HTTP または HTTPS であることを確認
            return (validUri.Scheme == Uri.UriSchemeHttp || validUri.Scheme == Uri.UriSchemeHttps);
        }

        /* URLリンク情報をデフォルトブラウザで表示する　*/
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(
              new Action(
                ( ) =>
                {
                    if (!IsValidUri(m_sURL))
                        return;

                    System.Diagnostics.Process process = new System.Diagnostics.Process();
                    // With UseShellExecute, the URL is handed to the shell, which opens it in the
                    // default browser.
                    process.StartInfo.UseShellExecute = true;
                    process.StartInfo.FileName = $"{m_sURL}";
                    process.Start();
                    process.Dispose();

                }));
            e.Handled = true;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // OKボタン押下時
            Close();
        }

        private void CopyUrl_Click(object sender, RoutedEventArgs e)
        {
            // クリップボードにコピー
            Clipboard.SetText(m_sURL);
        }

        private void Webbrowser_Click(object sender, RoutedEventArgs e)
        {
            // Webview2の起動は、Clientが署名したWebview2ランタイムが入っていて、チェックファイルがあること
            bool bWebviewLaunch = CheckWebviewFile();
            if (bWebviewLaunch == false)
                return;

            // Webviewの起動
            Common.g_AppDelegate?.Invoke(100, m_list);
            Close();
        }

        public void ResetInfo(List<string> list)
        {
            m_list = list;
            ShowMessage(list[0], list[1], list[2], list[3]);
        }

        private bool CheckWebviewFile()
        {
            // Webview2の起動は、Clientが署名したWebview2ランタイムが入っていて、チェックファイルがあること
            if (Func.ReadFile(System.Environment.ExpandEnvironmentVariables("%PROGRAMDATA%") + "\\AutoPassword Access Manager\\Data\\chkwebview.dat") == "")
            {
                MessageBox.Show("Failed to launch the webview. Microsoft Edge WebView2 is not installed.");
                return false;
            }

            return true;
        }
    }
}
