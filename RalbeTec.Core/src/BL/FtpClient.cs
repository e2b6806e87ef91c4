using FluentFTP;
using FluentFTP.Exceptions;
using RalbeTec.Core.DTO;
using RalbeTec.Core.Exceptions;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Model;
using RalbeTec.Core.Model.Settings;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RalbeTec.Core.BL
{
    /// <summary>
    /// One FTP connection (FluentFTP). Failures surface as FtpException, and a server that is out
    /// of space (reply 452 or 552) as FtpQuotaExceedException.
    /// </summary>
    public class FtpClient
    {
        /// <summary>
        /// Replaced on every ConnectAsync and null until the first one, so every operation except
        /// IsConnected needs a prior connect.
        /// </summary>
        private AsyncFtpClient _client;
        private string _server;

        /// <summary>
        /// Leaves the client unconnected, so ConnectAsync must be called before any transfer.
        /// </summary>
        public FtpClient()
        {
        }

        /// <summary>
        /// Connects at once, on port 21.
        /// </summary>
        public FtpClient(string userName, string password, string serverUrl)
        {
            // Blocks the caller until the connect finishes. Running it through Task.Run keeps the
            // awaits inside ConnectAsync off the caller's synchronization context, so a UI thread
            // does not wait on itself. The bool result is discarded, so a refused login leaves
            // IsConnected false instead of throwing.
            Task.Run(() => ConnectAsync(new Ftp() { Email = userName, Password = password, Server = serverUrl })).GetAwaiter().GetResult();
        }

        public bool IsConnected => _client != null && _client.IsConnected;

        /// <summary>
        /// False when the server refuses the login.
        /// </summary>
        public async Task<bool> ConnectAsync(BaseAccount account)
        {
            _server = account.Server;
            // Only an Ftp account carries a port; any other BaseAccount uses the standard FTP port
            // 21.
            int port = (account as Ftp)?.Port ?? 21;
            // The previous connection is disposed before it is replaced, so reconnecting does not
            // leave an open session behind.
            _client?.Dispose();
            _client = new AsyncFtpClient(account.Server, account.Email, account.Password, port);
            try
            {
                await _client.Connect();
                return _client.IsConnected;
            }
            catch (FtpAuthenticationException ex)
            {
                Logger.LogError("FTP login refused: " + account.Email, ex);
                return false;
            }
            catch (Exception ex)
            {
                throw Wrap("FTP connect failed: " + account.Server, ex);
            }
        }

        public Task<bool> DeleteFileAsync(string path, CancellationToken token)
        {
            return Run("DeleteFile " + path, async () => { await _client.DeleteFile(path, token); return true; });
        }

        /// <summary>
        /// Existing local files are kept; the download gets a free name beside them.
        /// </summary>
        public Task DownloadFilesAsync(string localDirectory, IEnumerable<string> remotePaths, CancellationToken token)
        {
            return Run("DownloadFiles", async () =>
            {
                foreach (var path in remotePaths)
                {
                    // The local name comes from Utils.GetUniqueFileName, so the Overwrite flag
                    // applies only to that chosen path.
                    string localPath = Utils.GetUniqueFileName(localDirectory, System.IO.Path.GetFileName(path));
                    // Any status other than Success, such as Skipped or Failed, ends the loop with
                    // an FtpException. Files downloaded before it stay on disk.
                    if (await _client.DownloadFile(localPath, path, FtpLocalExists.Overwrite, FtpVerify.None, null, token) != FtpStatus.Success)
                        throw new Exceptions.FtpException("Download failed: " + path);
                }
                return true;
            });
        }

        /// <summary>
        /// The layout uploads create: date folders, upload folders, then files.
        /// </summary>
        public Task<List<Item>> GetServerFilesAndFoldersAsync(string path, CancellationToken token)
        {
            return Run("GetListing " + path, () => ListAsync(path, 0, token));
        }

        /// <summary>
        /// Walks exactly three levels. Directories at levels 0 and 1 become CloudFolders whose
        /// children are listed recursively, and files are kept only at level 2. For /d1/u1/a.txt,
        /// level 0 adds folder d1, level 1 adds folder u1 and level 2 adds file a.txt. A file
        /// directly under / and a folder inside u1 are both dropped.
        /// </summary>
        private async Task<List<Item>> ListAsync(string path, int level, CancellationToken token)
        {
            var items = new List<Item>();
            // Each subfolder is listed before the next entry is looked at, so there is one
            // sequential request per folder.
            foreach (var entry in await _client.GetListing(path, token))
            {
                if (entry.Type == FtpObjectType.Directory && level < 2)
                    items.Add(new CloudFolder() { Name = entry.Name, Path = entry.FullName, Modified = entry.Modified, Files = await ListAsync(entry.FullName, level + 1, token) });
                else if (entry.Type == FtpObjectType.File && level == 2)
                    items.Add(new CloudFile() { Name = entry.Name, Path = entry.FullName, Modified = entry.Modified, Size = entry.Size });
            }
            return items;
        }

        /// <summary>
        /// Moves the folder sourceDir to destinationDir; the file paths name the file inside them.
        /// </summary>
        public Task MoveDirectoryAsync(string sourcePath, string destinationPath, string sourceDir, string destinationDir, CancellationToken token)
        {
            // If the destination already exists, FtpRemoteExists.Skip skips the move instead of
            // overwriting it.
            return Run($"MoveDirectory {sourceDir} to {destinationDir}", () => _client.MoveDirectory(sourceDir, destinationDir, FtpRemoteExists.Skip, token));
        }

        public Task RenameFileAsync(string sourcePath, string destinationPath, CancellationToken token)
        {
            return Run($"Rename {sourcePath} to {destinationPath}", async () => { await _client.Rename(sourcePath, destinationPath, token); return true; });
        }

        /// <summary>
        /// Returns the new folder's path.
        /// </summary>
        public Task<string> CreateDirectoryAsync(string parent, string name, CancellationToken token)
        {
            // Trailing slashes are trimmed so that parent "/" or "/a/" joins as "/name" or
            // "/a/name", with no double slash.
            string path = parent.TrimEnd('/') + "/" + name;
            // The true argument makes the server create any missing parent folders as well.
            return Run("CreateDirectory " + path, async () => { await _client.CreateDirectory(path, true, token); return path; });
        }

        /// <summary>
        /// Uploads each file into remoteDir and sets its progress, flags, UploadPath and ShareInfo.
        /// </summary>
        public async Task<List<ShareInfo>> UploadFilesAsync(string remoteDir, List<UploadMetadata> files, CancellationToken token)
        {
            var links = new List<ShareInfo>();
            foreach (var file in files)
            {
                // Only the local file name is kept: C:\in\a.txt uploaded into remoteDir "/d/"
                // becomes "/d/a.txt".
                string remotePath = remoteDir.TrimEnd('/') + "/" + System.IO.Path.GetFileName(file.Path);
                file.IsUploading = true;
                file.UploadProgress = 0;
                try
                {
                    Logger.LogInfo("Uploading file to: " + remotePath);
                    // Overwrite replaces a remote file with the same name. The false argument
                    // means missing folders in remoteDir are not created. The reporter copies
                    // FluentFTP's 0-100 percentage straight into UploadProgress.
                    var status = await _client.UploadFile(file.Path, remotePath, FtpRemoteExists.Overwrite, false, FtpVerify.None, new ProgressReporter(p => file.UploadProgress = p.Progress), token);
                    if (status != FtpStatus.Success)
                        throw new Exceptions.FtpException("Upload failed: " + file.Path);
                }
                catch (Exception ex)
                {
                    // The flags are reset so the failing item shows as neither uploading nor done.
                    // Files earlier in the list keep their completed state, but the links
                    // collected so far are lost with the exception.
                    file.IsUploading = false;
                    file.IsUploadCompleted = false;
                    file.UploadProgress = 0;
                    // Cancellation and already-converted FtpExceptions pass through unchanged;
                    // anything else goes through Wrap so that quota replies become
                    // FtpQuotaExceedException.
                    if (ex is OperationCanceledException || ex is Exceptions.FtpException)
                        throw;
                    throw Wrap("Upload failed: " + file.Path, ex);
                }
                file.UploadPath = remotePath;
                file.Created = DateTime.Now;
                file.ShareInfo = new ShareInfo() { Text = file.Name, Address = $"ftp://{_server}{remotePath}" };
                // Completion state is set only after the transfer succeeded and the path and link
                // were recorded.
                file.UploadProgress = 100;
                file.IsUploading = false;
                file.IsUploadCompleted = true;
                links.Add(file.ShareInfo);
            }
            return links;
        }

        /// <summary>
        /// Deletes every file and folder on the account.
        /// </summary>
        public Task DeleteAllAsync(CancellationToken token)
        {
            return Run("DeleteAll", async () =>
            {
                // Only the root's direct entries are listed. Each directory is removed through
                // DeleteDirectory, which in FluentFTP also deletes its contents.
                foreach (var entry in await _client.GetListing("/", token))
                {
                    if (entry.Type == FtpObjectType.Directory)
                        await _client.DeleteDirectory(entry.FullName, token);
                    else
                        await _client.DeleteFile(entry.FullName, token);
                }
                return true;
            });
        }

        /// <summary>
        /// The label goes only to the log; the message of the converted exception comes from the
        /// caught exception itself.
        /// </summary>
        private async Task<T> Run<T>(string what, Func<Task<T>> action)
        {
            try
            {
                return await action();
            }
            catch (Exception ex) when (!(ex is OperationCanceledException) && !(ex is Exceptions.FtpException))
            {
                throw Wrap(what, ex);
            }
        }

        /// <summary>
        /// Logs the failure under what, then looks for an FtpCommandException on the exception or
        /// one level down. Reply code 452 or 552 yields FtpQuotaExceedException with the server's
        /// message. Anything else becomes an FtpException carrying the inner exception's message
        /// when there is one, and the outer message otherwise.
        /// </summary>
        private static Exception Wrap(string what, Exception ex)
        {
            Logger.LogError(what, ex);
            var command = ex as FtpCommandException ?? ex.InnerException as FtpCommandException;
            if (command != null && (command.CompletionCode == "452" || command.CompletionCode == "552"))
                return new FtpQuotaExceedException(command.Message, ex);
            return new Exceptions.FtpException(ex.InnerException?.Message ?? ex.Message, ex);
        }

        /// <summary>
        /// Unlike Progress&lt;T&gt;, this calls the callback directly on FluentFTP's reporting
        /// thread instead of posting to a captured synchronization context.
        /// </summary>
        private class ProgressReporter : IProgress<FtpProgress>
        {
            private readonly Action<FtpProgress> _report;

            public ProgressReporter(Action<FtpProgress> report)
            {
                _report = report;
            }

            public void Report(FtpProgress value)
            {
                _report(value);
            }
        }
    }
}
