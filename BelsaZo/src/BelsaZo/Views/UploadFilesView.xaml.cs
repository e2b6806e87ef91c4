/*
 * Opens the upload window and gives its view model the context id as an upload token. The view
 * model is hooked to the window's Closing event.
 */
using System.Windows;
using BelsaZo.Helpers;
using GalaSoft.MvvmLight.Threading;
using ValmeMex.ViewModel;

namespace BelsaZo.Views
{
    public partial class UploadFilesView
    {

        public UploadFilesView(string contextId)
        {
            InitializeComponent();

            // Records the UI dispatcher so MvvmLight's DispatcherHelper can marshal view-model
            // updates onto this thread.
            DispatcherHelper.Initialize();

            WindowHelper.SetCurrentParent(this);
            if (DataContext is UploadFilesViewModel viewModel)
            {
                viewModel.UploadFileToken(contextId);
                Closing += viewModel.OnWindowClosing;
            }
        }
    }
}
