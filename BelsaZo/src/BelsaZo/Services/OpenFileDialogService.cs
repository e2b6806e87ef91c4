/*
 * Lets the user pick local content for upload and turns each pick into UploadMetadata entries with
 * path, name and byte size. For a folder it fetches the folder picker from the SimpleIoc container
 * and returns one directory entry. The entry's size is the total of every file beneath the folder.
 * Any other FileType opens a multi-select file dialog and returns one entry per file. A second
 * overload picks a single CSV file.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using BelsaZo.Enums;
using BelsaZo.Services.Interfaces;
using GalaSoft.MvvmLight.Ioc;
using RalbeTec.Core.Model;

namespace BelsaZo.Services
{
    public class OpenFileDialogService : IOpenFileDialogService
    {
        public List<UploadMetadata> OpenFileDialog(FileType type)
        {
            var result = new List<UploadMetadata>();

            if (type == FileType.Folder)
            {
                // The folder picker returns null when cancelled, so the list stays empty.
                var folder = SimpleIoc.Default.GetInstance<IOpenFolderDialogService>().OpenFolderDialog();
                if (!string.IsNullOrEmpty(folder))
                {
                    // Searches every subfolder, so the count and size cover nested files as well
                    // as top-level ones.
                    var files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
                    long size = 0;
                    foreach (var item in files)
                    {
                        size += new FileInfo(item).Length;
                    }
                    // For example, a folder named Docs holding 3 files of 10, 20 and 30 bytes
                    // gives the name "Docs (3 items)" and a size of 60.
                    result.Add(new UploadMetadata
                               {
                                   Path = folder,
                                   Name = $"{Path.GetFileName(folder)} ({files.Length} items)",
                                   IsDirectory = true,
                                   Size = size
                               });
                }
            }
            else
            {
                // Multiselect lets one dialog return several files. Cancelling returns the empty
                // list.
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Multiselect = true;
                if (dlg.ShowDialog() == true)
                {
                    foreach (var item in dlg.FileNames)
                    {
                        result.Add(new UploadMetadata
                                   {
                                       Path = item,
                                       Name = Path.GetFileName(item),
                                       Size = new FileInfo(item).Length
                                   });
                    }
                }
            }

            return result;
        }
        
        /// <summary>
        /// Returns the chosen CSV path, or null if the dialog is cancelled.
        /// </summary>
        public string OpenFileDialog()
        {
            OpenFileDialog dlg = new OpenFileDialog();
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
