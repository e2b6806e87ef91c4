/*
 * Each ShowDialog call builds a fresh TView, sets its owner from WindowHelper and blocks until it
 * closes. CloseDialog closes the stored window, if any, and clears it. Because of the blocking,
 * code that closes the window must run while it is open.
 */
using System.Windows;
using BelsaZo.Helpers;
using BelsaZo.Services.Interfaces;

namespace BelsaZo.Services
{
    public class ShowViewService<TView> : IShowViewService where TView : Window, new()
    {
        private TView _view;

        #region IShowViewService Implements

        public void ShowDialog()
        {
            _view = null;
            _view = new TView();
            _view.Owner = WindowHelper.GetCurrentParent();
            _view.ShowDialog();
        }

        public void CloseDialog()
        {
            if (_view != null)
            {
                _view.Close();
                _view = null;
            }
        }
        #endregion
    }
}
