/*
 * Declares the FTP client operations: connecting with a user name, password and server URL, or
 * from a BaseAccount. It also covers uploading files with an optional zip password, expiry and
 * recipient, and listing, downloading, renaming, moving and deleting remote files. The file
 * operations are asynchronous with a CancellationToken that defaults to none, while Connect and
 * IsConneted are synchronous.
 */
using RalbeTec.Core.DTO;
using RalbeTec.Core.Model;
using RalbeTec.Core.Model.Settings;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RalbeTec.Core.Services.Interface
{
    public interface IFtpClientService
    {
        bool Connect(string userName, string password, string serverUrl);
        Task<List<UploadedFileInfo>> UploadFilesAsync(List<UploadMetadata> files, Ftp ftp, string zipPassword = null, DateTime? expiry = null, FtpRecipient rec = null, CancellationToken token = default(CancellationToken));
        bool IsConneted();

        Task<bool> ConnectAsync(BaseAccount ftpAccount);

        Task<List<Item>> GetServerFilesAndFoldersAsync(string path, CancellationToken token = default(CancellationToken));

        Task<bool> DeleteFileAsync(string path, CancellationToken token = default(CancellationToken));

        Task DownloadFilesAsync(string localDirectory, List<Item> files, CancellationToken token = default(CancellationToken));
        Task RenameFilesAsync(string sourcePath, string destinationPath, CancellationToken token = default(CancellationToken));
        /// <summary>
        /// Takes both the full source and destination paths and both directories.
        /// </summary>
        Task MoveDirectoryAsync(string sourcePath, string destinationPath, string sourceDirectory, string destinationDirecotry, CancellationToken token = default(CancellationToken));
        Task DeleteAllAsync(CancellationToken token = default(CancellationToken));

    }
}
