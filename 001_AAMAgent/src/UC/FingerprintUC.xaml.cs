using System.Windows.Controls;

namespace AAMAgent.UC
{
    public partial class FingerprintUC : UserControl
    {
        public FingerprintUC(FingerprintVM vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
