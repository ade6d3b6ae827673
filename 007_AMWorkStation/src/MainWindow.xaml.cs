using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using AMWorkStation.Controls;
using AMWorkStation.Models;

namespace AMWorkStation
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
    {
        private StringModel m_sm = new StringModel();
        private string m_sCulture;

        public MainWindow()
        {
            InitializeComponent();

            m_sCulture = CultureInfo.CurrentUICulture.Name.ToLower().Contains("ko") ? "ko" : "en";
            m_sm.Init(m_sCulture);
            DataContext = m_sm;

            // The adorner layer exists only once the window is loaded.
            Loaded += (s, e) =>
            {
                SetWatermark(pbCurrent, "p_sCurrentPW");
                SetWatermark(pbNew, "p_sNewPW");
                SetWatermark(pbConfirm, "p_sConfirmNPW");
            };
        }

        /// <summary>
        /// Hints the box with the StringModel text, hidden while the box holds a password.
        /// </summary>
        private void SetWatermark(PasswordBox box, string sProperty)
        {
            TextBlock tbHint = new TextBlock();
            tbHint.SetBinding(TextBlock.TextProperty, new Binding(sProperty) { Source = m_sm });
            WatermarkAdorner adorner = new WatermarkAdorner(box, tbHint);
            AdornerLayer.GetAdornerLayer(box).Add(adorner);
            box.PasswordChanged += (s, e) => tbHint.Visibility = box.Password == "" ? Visibility.Visible : Visibility.Hidden;
        }

        private void Language_Click(object sender, RoutedEventArgs e)
        {
            m_sCulture = m_sCulture == "ko" ? "en" : "ko";
            m_sm.Reset(m_sCulture);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
