using System.Windows;

namespace BelsaZo.Views
{
    /// <summary>
    /// Interaction logic for SelectRecipientView.xaml
    /// </summary>
    public partial class SelectRecipientView : Window
    {
        public SelectRecipientView()
        {
            InitializeComponent();
        }
    }
}
