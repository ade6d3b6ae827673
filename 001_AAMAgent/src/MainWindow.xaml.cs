/*
 * Hooks the main window's Win32 message handling once the window is loaded, and passes one custom
 * user-range message on to the shared application delegate with code 200 and no data.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AAMCSLibrary;

namespace AAMAgent
{
    public partial class MainWindow : Window
    {
        public const int WM_USER = 0x0400;
        /// <summary>
        /// WM_USER is 0x0400, so this message number is 0x0400 + 200 = 0x04C8 (1224).
        /// </summary>
        public const int WM_STOPTRAY_MSG = WM_USER + 200;

        public MainWindow()
        {
            InitializeComponent();
            // The hook is added in Loaded because the window handle read through
            // WindowInteropHelper exists only after the window has been created.
            Loaded += (s, e) =>
            {
                System.Windows.Interop.HwndSource source = System.Windows.Interop.HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle);
                source.AddHook(WndProc);
            };
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            IntPtr intRet = IntPtr.Zero;
            if (msg == WM_STOPTRAY_MSG)
            {
                /************************************************************
                 * トレイアイコンのExitメニューの実行時にメッセージをポスト *
                 * そうすることで、PropertyWindow、ApprovalWindowを閉      *
                 ************************************************************/
                if (Common.g_AppDelegate != null)
                    Common.g_AppDelegate.Invoke(200, null);
            }

            // Always returns zero and never sets handled, so every message, this one included,
            // goes on to normal processing.
            return intRet;
        }
    }
}
