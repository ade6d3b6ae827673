using System.Windows.Controls;

namespace AAMAgent.UC
{
    public partial class MessageBoxUC : UserControl
    {
        public MessageBoxUC(MessageBoxVM vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
