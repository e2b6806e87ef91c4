/*
 * File dialog contract: a FileType overload returns upload metadata, and another overload returns
 * a string.
 */
using System.Collections.Generic;
using BelsaZo.Enums;
using RalbeTec.Core.Model;

namespace BelsaZo.Services.Interfaces
{
    public interface IOpenFileDialogService
    {
        List<UploadMetadata> OpenFileDialog(FileType type);
        string OpenFileDialog();
    }
}
