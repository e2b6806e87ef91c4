/*
 * Asks for a CSV save path and returns it, or null if the dialog is cancelled.
 */
using Microsoft.Win32;
using BelsaZo.Services.Interfaces;

namespace BelsaZo.Services
{
    public class OpenSaveFileDialogService : IOpenSaveFileDialogService
    {
        public string OpenSaveFileDialog()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "CSV file (*.csv)|*.csv";
            var result = dlg.ShowDialog();
            if (result == true)
            {
                return dlg.FileName;
            }

            return null;
        }
    }
}
