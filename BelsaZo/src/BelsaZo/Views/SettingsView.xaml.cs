/*
 * Opens the settings window and hands the context id to its own view model and to each embedded
 * tab's view model. The links tab also gets the email list. Switching to the links or FTP tab
 * reloads that tab's collection. Two flags record which of those tabs was loaded last, so staying
 * on it does not reload again.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using BelsaZo.Extensions;
using BelsaZo.Helpers;
using GalaSoft.MvvmLight.Threading;
using ValmeMex.ViewModel;
using ValmeMex.ViewModel.Settings;

namespace BelsaZo.Views
{
    public partial class SettingsView
    {
        private bool _isLinksTabSelected;
        private bool _isFtpTabSelected;

        public SettingsView(string contextId, List<string> emails, bool showManagedLinks = false)
        {
            InitializeComponent();
            SourceInitialized += (x, y) => { this.HideMinimizeButton(); };

            // Captures the UI thread's dispatcher for MvvmLight's DispatcherHelper before the view
            // models are used.
            DispatcherHelper.Initialize();

            WindowHelper.SetCurrentParent(this);
            if (DataContext is SettingsViewModel viewModel)
            {
                viewModel.SetContext(contextId);
                Closing += viewModel.OnWindowClosing;
            }
            if (ralbetecControl.DataContext is RalbeTecViewModel ralbeTecViewModel)
                ralbeTecViewModel.SetContext(contextId);
            if (ftpControl.DataContext is FtpViewModel ftpViewModel)
                ftpViewModel.SetContext(contextId);
            if (linksControl.DataContext is LinksViewModel linksViewModel)

                linksViewModel.SetContext(contextId, emails);

            // Subscribed after the contexts are set, so any refresh runs on view models that
            // already know their context.
            tabControl.SelectionChanged += TabControl_SelectionChanged;

            // Selecting here raises SelectionChanged, so the links collection is loaded when the
            // window opens.
            if (showManagedLinks)
                linksTabItem.IsSelected = true;
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged also bubbles up from selectors inside the tabs. This check skips a
            // reload while the already-loaded tab stays selected.
            if ((linksTabItem.IsSelected && _isLinksTabSelected) ||
                (ftpTabItem.IsSelected && _isFtpTabSelected))
                return;

            // Detached during the refresh so selection changes it causes cannot re-enter this
            // handler.
            tabControl.SelectionChanged -= TabControl_SelectionChanged;

            // Clearing both flags means returning to a tab after visiting another one reloads it.
            _isLinksTabSelected = false;
            _isFtpTabSelected = false;

            if (linksTabItem.IsSelected)
            {
                if (linksControl.DataContext is LinksViewModel linksViewModel)
                    linksViewModel.RefreshLinksCollection();
                _isLinksTabSelected = true;
            }
            else if (ftpTabItem.IsSelected)
            {
                if (ftpControl.DataContext is FtpViewModel ftpViewModel)
                    ftpViewModel.RefreshAccountsCollection();
                _isFtpTabSelected = true;
            }

            tabControl.SelectionChanged += TabControl_SelectionChanged;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Hands the link to the shell, which opens it with the default handler. Marking it
            // handled stops the frame from navigating.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
