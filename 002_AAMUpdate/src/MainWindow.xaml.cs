/*
 * Hosts the main window. It creates the view model as the data context, and once the window is
 * loaded it hooks the Win32 message procedure, may move the window to the screen origin, and then
 * initializes the view model. The buttons either forward to the view model or shut the application
 * down. A private window message carries an install status number in lParam to the view model.
 */
using System;
using System.Windows.Input;
using System.Windows.Interop;

namespace AAMUpdate
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow
    {
        public const int WM_USER = 0x0400;
        /// <summary>
        /// WM_USER is 0x0400, so this equals 0x0464 (1024 + 100), inside the range reserved for
        /// private messages.
        /// </summary>
        public const int WM_INSTALL_MSG = (WM_USER + 100);

        MainWindowVM m_vm = null;

        public MainWindow()
        {
            InitializeComponent();
            m_vm = new MainWindowVM();
            this.DataContext = m_vm;

            // The window handle exists only after the window is created, so the hook is added in
            // Loaded rather than in the constructor.
            this.Loaded += (sender, e) =>
            {
                HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
                source.AddHook(WndProc);

                // When Common.g_cmd is 1, the window is pinned to the top-left corner at (0, 0).
                if (Common.g_cmd == 1)
                {
                    this.Left = 0;
                    this.Top = 0;
                }

                // Init runs last, after the hook is in place, so the view model can already
                // receive install messages.
                m_vm.Init(this);
            };
        }

        /// <summary>
        /// 左クリックが押された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove lets the borderless grid drag the window and is valid only while the left
            // button is down.
            this.DragMove();
        }

        /// <summary>
        /// 【実行】ボタン押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (null != m_vm)
            {
                m_vm.OnClick(null);
            }
        }

        /// <summary>
        /// 【キャンセル】ボタン押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            IntPtr r = IntPtr.Zero;
            // The handled flag stays false and the result is always zero, so default processing
            // still sees each message.
            if (msg == WM_INSTALL_MSG)
            {
                m_vm.PutInstallMsg(lParam.ToInt32());
            }
            return r;
        }
    }
}
