/*
 * Holds one FtpClient, which Connect or ConnectAsync replaces on each call, and forwards every
 * other operation to that current client, so a connect call must come first. Each method checks
 * the cancellation token before delegating. Every upload call gets its own folder: a folder named
 * after the local date under root, then a random GUID folder inside it. The share links the client
 * returns are matched back to the input metadata by address to build UploadedFileInfo records.
 */
using RalbeTec.Core.BL;
using RalbeTec.Core.DTO;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Model;
using RalbeTec.Core.Model.Settings;
using RalbeTec.Core.Services.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RalbeTec.Core.Services {

    public class FtpClientService : IFtpClientService {
        private FtpClient _client;
        public bool Connect(string userName, string password, string serverUrl) {
            // This constructor overload takes the credentials directly, and IsConnected reports
            // whether it got a connection.
            _client = new FtpClient(userName, password, serverUrl);
            return _client.IsConnected;
        }

        public Task<bool> ConnectAsync(BaseAccount ftpAccount) {
            // The client is built without arguments here and is connected by ConnectAsync with the
            // account.
            _client = new FtpClient();
            return _client.ConnectAsync(ftpAccount);
        }

        public async Task<bool> DeleteFileAsync(string path, CancellationToken token = default) {
            TaskCancellationExtension.ThrowIfTaskCancellationRequested(token);
            return await _client.DeleteFileAsync(path, token);
        }

        public Task DownloadFilesAsync(string localDirectory, List<Item> files, CancellationToken token = default) {
            TaskCancellationExtension.ThrowIfTaskCancellationRequested(token);
            // Only each item's Path goes to the client.
            return _client.DownloadFilesAsync(localDirectory, files.Select(t => t.Path), token);
        }

        public async Task<List<Item>> GetServerFilesAndFoldersAsync(string path, CancellationToken token = default) {
            TaskCancellationExtension.ThrowIfTaskCancellationRequested(token);
            return await _client.GetServerFilesAndFoldersAsync(path, token);
        }

        public bool IsConneted() {
            // This is false before any connect call has made a client.
            return _client != null && _client.IsConnected;
        }

        public Task MoveDirectoryAsync(string sourcePath, string destinationPath, string sourceDirectory, string destinationDirecotry, CancellationToken token = default) {
            TaskCancellationExtension.ThrowIfTaskCancellationRequested(token);
            return _client.MoveDirectoryAsync(sourcePath, destinationPath, sourceDirectory, destinationDirecotry, token);
        }

        public Task RenameFilesAsync(string sourcePath, string destinationPath, CancellationToken token = default) {
            TaskCancellationExtension.ThrowIfTaskCancellationRequested(token);
            return _client.RenameFileAsync(sourcePath, destinationPath, token);
        }

        public async Task<List<UploadedFileInfo>> UploadFilesAsync(List<UploadMetadata> files, Ftp ftp, string zipPassword = null, DateTime? expiry = null, FtpRecipient rec = null, CancellationToken token = default) {
            TaskCancellationExtension.ThrowIfTaskCancellationRequested(token);
            //Separate upload into date folder
            var dateDirectory = await _client.CreateDirectoryAsync("/", DateTime.Now.ToString("yyyyMMdd"), token);

            TaskCancellationExtension.ThrowIfTaskCancellationRequested(token);
            // separate into guid folder
            var guidDir = await _client.CreateDirectoryAsync(dateDirectory, Guid.NewGuid().ToString("N"), token);

            TaskCancellationExtension.ThrowIfTaskCancellationRequested(token);
            var result = await _client.UploadFilesAsync(guidDir, files, token);
            // A null or empty result from the client makes this method return null, not an empty
            // list.
            if (result?.Count > 0) {
                var uploaded = new List<UploadedFileInfo>();
                foreach (var link in result) {
                    // Links whose address matches no input are skipped, and if two inputs share an
                    // address the first one wins.
                    var originalFile = files.Where(t => t.ShareInfo.Address == link.Address).FirstOrDefault();
                    if (originalFile != null) {
                        // ZipPassword is attached only when Ext is exactly ".zip"
                        // (case-sensitive), and expiry, account and recipient are copied onto
                        // every record.
                        uploaded.Add(new UploadedFileInfo {
                            Name = originalFile.Name,
                            Host = HostType.FTP,
                            Created = originalFile.Created,
                            Path = originalFile.UploadPath,
                            FilePath = originalFile.Path,
                            ZipPassword = originalFile.Ext == ".zip" ? zipPassword : null,
                            Expiry = expiry,
                            Account = ftp,
                            Recipient = rec
                        });
                    }
                }
                return uploaded;
            }
            return null;
        }

        public Task DeleteAllAsync(CancellationToken token = default) {
            TaskCancellationExtension.ThrowIfTaskCancellationRequested(token);
            // Cancellation is checked only once, before the client call starts.
            return _client.DeleteAllAsync(token);
        }
    }
}
