using BelsaZo.Models;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValmeMex.ViewModel.Settings;

namespace BelsaZo.Views.SettingsSubViews
{
    public partial class LinksView : UserControl
    {
        public LinksView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Commits a row's inline expiry editor: the date picker and the HH:mm box beside the Save
        /// button. Without a date or a valid time the editor stays open.
        /// </summary>
        private async void SaveExpiry_Click(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            var editor = (Panel)button.Parent;
            DateTime? date = editor.Children.OfType<DatePicker>().First().SelectedDate;
            if (!date.HasValue || !TimeSpan.TryParse(editor.Children.OfType<TextBox>().First().Text, out TimeSpan time))
                return;
            var model = (UploadedFileInfoModel)button.DataContext;
            await ((LinksViewModel)DataContext).UpdateExpiry(model, date.Value.Date + time);
            model.IsInEditMode = false;
        }

        private void CancelExpiry_Click(object sender, RoutedEventArgs e)
        {
            ((UploadedFileInfoModel)((FrameworkElement)sender).DataContext).IsInEditMode = false;
        }
    }
}
