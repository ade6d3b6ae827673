using System;
using System.Collections.Generic;
using System.Windows;
using AAMCSLibrary;

namespace AAMAgent.Windows
{
    /// <summary>
    /// Shows an approval request's page in WebView2. The list holds the title, the message, the URL
    /// and the receipt time. Only http and https URLs are opened.
    /// </summary>
    public partial class WebMessageWin : Window
    {
        public WebMessageWin(List<string> list)
        {
            InitializeComponent();
            Common.SetWindowAndTitleIcon(this, imgTitleIcon);

            tbTitle.Text = list[0];
            tbMsg.Text = list[1].Replace("|", " ");
            tbTime.Text = list[3];

            Uri uri;
            if (Uri.TryCreate(list[2], UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                webView.Source = uri;
            }
            else
            {
                Func.WriteLog(Common.LOG_ERROR, "{0} not an http(s) url [{1}]", Func.LogPos("aamagent", "WebMessageWin"), list[2]);
            }
        }

        /// <summary>
        /// Brings the open window back, maximized, in front.
        /// </summary>
        public void Maximize()
        {
            Show();
            WindowState = WindowState.Maximized;
            Activate();
        }
    }
}
