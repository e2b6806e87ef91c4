using System.Windows;

namespace BelsaZo.Views
{
    /// <summary>
    /// Interaction logic for SelectAccountView.xaml
    /// </summary>
    public partial class SelectAccountView : Window
    {
        public SelectAccountView()
        {
            InitializeComponent();
        }
    }
}
