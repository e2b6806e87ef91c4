/*
 * Asks the user for a folder and returns its path, or null on cancel. Where the platform supports
 * the common file dialog, it opens as a folder picker that starts in the default download path.
 * Otherwise it uses the Windows Forms folder browser. Either dialog is disposed when its scope
 * ends.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows.Forms;
using BelsaZo.Services.Interfaces;
using RalbeTec.Core.Helpers;

namespace BelsaZo.Services
{
    public class OpenFolderDialogService : IOpenFolderDialogService
    {
        public string OpenFolderDialog()
        {
            if (CommonFileDialog.IsPlatformSupported)
            {
                using var cofd =
                            new CommonOpenFileDialog() { IsFolderPicker = true, DefaultDirectory = Utils.GetDefaultDownloadPath() };
                var result = cofd.ShowDialog();
                if (result == CommonFileDialogResult.Ok)
                {
                    return cofd.FileName;
                }
            }
            else
            {
                using var browserDialog = new FolderBrowserDialog();
                if (browserDialog.ShowDialog() == DialogResult.OK)
                {
                    return browserDialog.SelectedPath;
                }
            }

            return null;
        }
    }
}
