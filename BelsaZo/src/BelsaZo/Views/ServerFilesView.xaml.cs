using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelsaZo.Models;
using ValmeMex.ViewModel;

namespace BelsaZo.Views
{
    /// <summary>
    /// Interaction logic for ServerFilesView.xaml
    /// </summary>
    public partial class ServerFilesView : Window
    {
        public ServerFilesView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// RenameCommand shows the edit box; the box is refreshed from the model and focused, so
        /// Enter or leaving it commits.
        /// </summary>
        private void RenameBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var box = (TextBox)sender;
            if ((bool)e.NewValue)
            {
                box.GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();
                box.Focus();
                box.SelectAll();
            }
        }

        private void RenameBox_KeyDown(object sender, KeyEventArgs e)
        {
            var box = (TextBox)sender;
            if (e.Key == Key.Enter)
            {
                CommitRename(box);
            }
            else if (e.Key == Key.Escape)
            {
                ((FileModel)box.DataContext).IsInEditMode = false;
                e.Handled = true;
            }
        }

        private void RenameBox_LostFocus(object sender, RoutedEventArgs e)
        {
            CommitRename((TextBox)sender);
        }

        /// <summary>
        /// The view model expects the new name already on the model and the old one as argument.
        /// Edit mode ends first, so the LostFocus that follows Enter does not commit twice.
        /// </summary>
        private async void CommitRename(TextBox box)
        {
            var model = (FileModel)box.DataContext;
            if (!model.IsInEditMode)
                return;

            model.IsInEditMode = false;
            var oldText = model.Name;
            if (string.IsNullOrWhiteSpace(box.Text) || box.Text == oldText)
                return;

            model.Name = box.Text;
            await ((ServerFilesViewModel)DataContext).RenameFile(model, oldText);
        }
    }
}
