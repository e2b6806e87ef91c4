/*
 * Wraps the service's REST endpoints. Each call passes an OAuth token and secret to RalbeTecClient
 * and maps the replies into settings types. Login, verify and add-account replies become
 * RalbeTecAccount objects through ToAccount, which takes over names already in the settings.
 * Verify and add refresh the config service's password cache. Every link list is stamped with
 * HostType.RalbeTec, and the server folder tree becomes CloudFolder items. Calls given no
 * credentials take them from Config.RalbeTecAccount, read when the call is made.
 */
using RalbeTec.Core.BL;
using RalbeTec.Core.DTO;
using RalbeTec.Core.DTO.ESR;
using RalbeTec.Core.DTO.FDR;
using RalbeTec.Core.Exceptions;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Model;
using RalbeTec.Core.Model.Settings;
using RalbeTec.Core.Services.Interface;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RalbeTec.Core.Services {

    /// <summary>
    /// The file-sharing service account over RalbeTecClient. Calls without credentials use the
    /// signed-in account (Config.RalbeTecAccount).
    /// </summary>
    public class RalbeTecAccountService : IRalbeTecAccountService {
        private const string LoginUrl = "api/login";
        private readonly RalbeTecClient _client;
        private readonly IConfigService _configService;

        /// <summary>
        /// One reply entry of "api/transfers": the link the file will get and the URL to send its
        /// bytes to.
        /// </summary>
        private class UploadSlot {
            public UploadedFileInfo Link { get; set; }
            public string UploadUrl { get; set; }
        }

        /// <summary>
        /// The folder tree as "api/files" returns it; ToFolder converts it into CloudFolder items.
        /// </summary>
        private class ServerFolder {
            public int Id { get; set; }
            public string Name { get; set; }
            public string Path { get; set; }
            public DateTime Modified { get; set; }
            public List<ServerFolder> Folders { get; set; } = new List<ServerFolder>();
            public List<CloudFile> Files { get; set; } = new List<CloudFile>();
        }

        public RalbeTecAccountService(RalbeTecClient client, IConfigService configService) {
            Logger.LogInfo("Ctor: RalbeTecAccountService");
            _client = client;
            _configService = configService;
        }

        public async Task<RalbeTecAccount> LoginAsync(string email, string password, bool isAccountVerification = false) {
            Logger.LogInfo("LoginAsync: " + email);
            // Any exception from the client passes through unchanged. Only a null reply is turned
            // into an exception here.
            var info = await _client.Login(LoginUrl, email, password, isAccountVerification);
            if (info == null)
                throw new Exception("Login failed: " + email);
            // Marks the client active only after a login that succeeded; Logout clears it again.
            _client.IsActive = true;
            return ToAccount(info, password);
        }

        public async Task<RalbeTecAccount> VerifyAccountAsync(string email, string password, bool isAccountVerification = false, bool updateCache = true) {
            Logger.LogInfo("VerifyAccountAsync: " + email);
            RalbeTecAccountInfo info;
            try {
                info = await _client.Login(LoginUrl, email, password, isAccountVerification);
            }
            catch (UnauthorizedException) {
                return null;
            }
            if (info == null)
                return null;
            // The cached password is removed and added again, so a changed password replaces the
            // old one. With updateCache false the cache stays as it was.
            if (updateCache) {
                _configService.RemoveFromCache(email);
                _configService.AddToCache(email, password);
            }
            return ToAccount(info, password);
        }

        public async Task<List<UploadedFileInfo>> UploadFilesAsync(List<UploadMetadata> files, RalbeTecAccount account, string zipPass = null, DateTime? expiry = null, CancellationToken token = default) {
            var creds = account.AccountCredentials;
            // Declares every file's name and current size on disk before any bytes are sent.
            // FileInfo.Length throws when a path is missing or is a folder, so every entry must be
            // an existing file.
            var body = new { files = files.Select(t => new { name = Path.GetFileName(t.Path), size = new FileInfo(t.Path).Length }).ToList(), expiry, zipPassword = zipPass };
            var slots = await _client.PostAsync<List<UploadSlot>>("api/transfers", body, creds.OAuthToken, creds.OAuthSecret, token);
            var links = new List<UploadedFileInfo>();
            // Expects the reply to hold one slot per file, in the same order, because slot i is
            // paired with file i. Files go one at a time, and cancellation is checked before each
            // one.
            for (int i = 0; i < files.Count; i++) {
                token.ThrowIfTaskCancellationRequested();
                await _client.UploadFileAsync(slots[i].UploadUrl, files[i], token);
                var link = slots[i].Link;
                // The client fills only the link's own fields, so the local path, zip password,
                // expiry and account are set here.
                link.Host = HostType.RalbeTec;
                link.FilePath = files[i].Path;
                link.ZipPassword = zipPass;
                link.Expiry = expiry;
                link.Account = account;
                links.Add(link);
            }
            return links;
        }

        public async Task<List<RalbeTecAccount>> GetAccountsList(RalbetecCredentials creds, CancellationToken token = default) {
            var infos = await _client.Get<List<RalbeTecAccountInfo>>("api/accounts", creds.OAuthToken, creds.OAuthSecret, token);
            // Only accounts whose email has a cached password get one; the others get a null
            // password.
            return infos.Select(t => ToAccount(t, _configService.IsCredentialsCached(t.Email) ? _configService.GetLocalCacheCreds(t.Email) : null)).ToList();
        }

        public async Task<List<UploadedFileInfo>> GetLinksAsync(RalbetecCredentials creds, CancellationToken token = default) {
            return ToLinks(await _client.Get<List<UploadedFileInfo>>("api/links", creds.OAuthToken, creds.OAuthSecret, token));
        }

        public async Task<List<UploadedFileInfo>> GetMultipleLinksAsync(List<int> linkIds, RalbetecCredentials creds, CancellationToken token = default) {
            // Example: ids 3 and 7 give "api/links?ids=3,7"; an empty list gives "api/links?ids=".
            return ToLinks(await _client.Get<List<UploadedFileInfo>>("api/links?ids=" + string.Join(",", linkIds), creds.OAuthToken, creds.OAuthSecret, token));
        }

        public Task<bool> DeleteLinksAsync(List<int> links, RalbetecCredentials creds, CancellationToken token = default) {
            return _client.DeleteAsync<bool>("api/links", new { ids = links }, creds.OAuthToken, creds.OAuthSecret, token);
        }

        /// <summary>
        /// Clears IsActive before the request, so the client counts as inactive even if the request
        /// fails. A null creds passes a null token and secret.
        /// </summary>
        public void Logout(int accountId, string password, RalbetecCredentials creds) {
            Logger.LogInfo("Logout: " + accountId);
            _client.IsActive = false;
            // Run off the caller's context, so a UI thread waiting here does not block the awaits inside.
            Task.Run(() => _client.PostAsync<bool>("api/logout", new { accountId }, creds?.OAuthToken, creds?.OAuthSecret)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The user of the signed-in account kept in the settings, so it is known again after a restart.
        /// </summary>
        public User GetLoggedInUser() {
            var account = _configService.GetConfig().RalbeTecAccount;
            return account != null && account.IsSignedIn ? account.User : null;
        }

        public async Task<RalbeTecAccount> AddAccountAsync(string email, string password) {
            // Uses the signed-in account's credentials; with none signed in, an empty credentials
            // object is sent.
            var creds = SignedInCredentials();
            var info = await _client.PostAsync<RalbeTecAccountInfo>("api/accounts", new { email, password }, creds.OAuthToken, creds.OAuthSecret);
            if (info == null)
                throw new Exception("Adding account failed: " + email);
            // Like VerifyAccountAsync, this replaces any cached password for the email.
            _configService.RemoveFromCache(email);
            _configService.AddToCache(email, password);
            return ToAccount(info, password);
        }

        public Task<bool> DeleteAccountAsync(int accountId, CancellationToken token) {
            var creds = SignedInCredentials();
            return _client.DeleteAsync<bool>("api/accounts/" + accountId, creds.OAuthToken, creds.OAuthSecret, token);
        }

        public Task<bool> DeleteAllAsync(RalbetecCredentials creds, CancellationToken token) {
            return _client.DeleteAsync<bool>("api/files/all", creds.OAuthToken, creds.OAuthSecret, token);
        }

        public async Task<List<Item>> GetServerFilesAndFoldersAsync(RalbetecCredentials accountCredentials, CancellationToken token) {
            var folders = await _client.Get<List<ServerFolder>>("api/files", accountCredentials.OAuthToken, accountCredentials.OAuthSecret, token);
            // Each top-level server folder becomes a CloudFolder, and ToFolder converts the
            // folders inside it.
            return folders.Select(ToFolder).ToList<Item>();
        }

        public Task<bool> DeleteFilesAsync(List<Item> selectedFiles, RalbetecCredentials creds, CancellationToken token) {
            return _client.DeleteAsync<bool>("api/files", new { ids = selectedFiles.Select(t => t.Id).ToList() }, creds.OAuthToken, creds.OAuthSecret, token);
        }

        public async Task DownloadFilesAsync(string downloadPath, List<Item> selectedFiles, RalbetecCredentials creds, CancellationToken token) {
            // Files are fetched one at a time, in list order, and cancellation is checked before
            // each. An exception stops the rest, and files already written stay in place.
            foreach (var file in selectedFiles) {
                token.ThrowIfTaskCancellationRequested();
                await _client.DownloadFileAsync(downloadPath, file, token);
            }
        }

        public async Task<Item> RenameFileAsync(int fileId, string fileName, RalbetecCredentials accountCredentials, CancellationToken token = default) {
            // The renamed file comes back as a CloudFile and is returned as an Item.
            return await _client.PutAsync<CloudFile>("api/files/" + fileId, new { name = fileName }, accountCredentials.OAuthToken, accountCredentials.OAuthSecret, token);
        }

        public Task<DateTime?> GetDownloadedFileDateTimeAsync(int fileId, RalbetecCredentials accountCredentials, CancellationToken token = default) {
            return _client.Get<DateTime?>("api/links/" + fileId + "/downloaded", accountCredentials.OAuthToken, accountCredentials.OAuthSecret, token);
        }

        public Task<AppInfo> GetAppUpdateInformationAsync(CancellationToken token = default) {
            // The only call that sends no credentials.
            return _client.Get<AppInfo>("api/app", token: token);
        }

        /// <summary>
        /// Each link is sent with the credentials of the account it was shared from, or of the
        /// signed-in account.
        /// </summary>
        public async Task UpdateLinksAsync(List<UploadedFileInfo> links, CancellationToken token = default) {
            // Links whose Account is not a RalbeTecAccount, or has no credentials, fall back to
            // the signed-in account. One PUT is sent for each distinct credentials key, holding
            // all of that group's links.
            foreach (var group in links.GroupBy(t => (t.Account as RalbeTecAccount)?.AccountCredentials ?? SignedInCredentials())) {
                // Only the id and the email fields are sent, so other link fields are left
                // unchanged on the service.
                var body = group.Select(t => new { id = t.Id, senderEmail = t.SenderEmail, emailSent = t.EmailSent, emails = t.Emails, subject = t.Subject }).ToList();
                await _client.PutAsync<bool>("api/links", body, group.Key.OAuthToken, group.Key.OAuthSecret, token);
            }
        }

        public Task<bool> UpdateBulkExpiryAsync(List<int> ids, DateTime? newExpiry, RalbetecCredentials accountCredentials) {
            return _client.PutAsync<bool>("api/links/expiry", new { ids, expiry = newExpiry }, accountCredentials.OAuthToken, accountCredentials.OAuthSecret);
        }

        public async Task<List<UploadedFileInfo>> ChangeBulkLinksAsync(List<int> ids, RalbetecCredentials accountCredentials) {
            return ToLinks(await _client.PostAsync<List<UploadedFileInfo>>("api/links/change", new { ids }, accountCredentials.OAuthToken, accountCredentials.OAuthSecret));
        }

        public async Task<List<UploadedFileInfo>> ShareFilesAsync(List<int> ids, DateTime? expire, RalbetecCredentials accountCredentials) {
            return ToLinks(await _client.PostAsync<List<UploadedFileInfo>>("api/links/share", new { ids, expiry = expire }, accountCredentials.OAuthToken, accountCredentials.OAuthSecret));
        }

        public Task<FtpAccount> CreateFtpAccountAsync(FtpAccount account, RalbetecCredentials accountCredentials, CancellationToken token = default) {
            return _client.PostAsync<FtpAccount>("api/ftp", account, accountCredentials.OAuthToken, accountCredentials.OAuthSecret, token);
        }

        public Task<List<FtpAccount>> GetFtpAccountsAsync(RalbetecCredentials creds, CancellationToken token = default) {
            return _client.Get<List<FtpAccount>>("api/ftp", creds.OAuthToken, creds.OAuthSecret, token);
        }

        public Task<FtpAccount> UpdateFtpAccountAsync(int accountId, FtpAccount account, RalbetecCredentials accountCredentials, CancellationToken token = default) {
            return _client.PutAsync<FtpAccount>("api/ftp/" + accountId, account, accountCredentials.OAuthToken, accountCredentials.OAuthSecret, token);
        }

        public Task<bool> DeleteFtpAccountAsync(int accountId, RalbetecCredentials creds, CancellationToken token) {
            return _client.DeleteAsync<bool>("api/ftp/" + accountId, creds.OAuthToken, creds.OAuthSecret, token);
        }

        public Task<bool> DeleteAllFtpAccountsAsync(RalbetecCredentials creds, CancellationToken token) {
            return _client.DeleteAsync<bool>("api/ftp", creds.OAuthToken, creds.OAuthSecret, token);
        }

        public Task<List<FileDetectionInfo>> GetFileAttachmentRulesListAsync(RalbetecCredentials creds, CancellationToken token = default) {
            return _client.Get<List<FileDetectionInfo>>("api/rules/files", creds.OAuthToken, creds.OAuthSecret, token);
        }

        public Task<FileDetectionInfo> CreateUpdateFileAttachmentRuleAsync(FileDetectionInfo info, RalbetecCredentials creds, CancellationToken token = default) {
            return CreateUpdateRuleAsync("api/rules/files", info.Id, info, creds, token);
        }

        public Task<bool> DeleteFileAttachmentRulesAsync(int id, RalbetecCredentials creds, CancellationToken token = default) {
            return _client.DeleteAsync<bool>("api/rules/files/" + id, creds.OAuthToken, creds.OAuthSecret, token);
        }

        public Task<bool> DeleteFileAttachmentRulesAsync(List<int> rules, RalbetecCredentials creds, CancellationToken token = default) {
            return _client.DeleteAsync<bool>("api/rules/files", new { ids = rules }, creds.OAuthToken, creds.OAuthSecret, token);
        }

        public Task<List<EmailSenderRule>> GetEmailSenderRulesAsync(RalbetecCredentials creds, CancellationToken token = default) {
            return _client.Get<List<EmailSenderRule>>("api/rules/senders", creds.OAuthToken, creds.OAuthSecret, token);
        }

        public Task<EmailSenderRule> CreateUpdateEmailSenderRuleAsync(EmailSenderRule info, RalbetecCredentials creds, CancellationToken token = default) {
            return CreateUpdateRuleAsync("api/rules/senders", info.Id, info, creds, token);
        }

        public Task<bool> DeleteEmailSenderRulesAsync(List<int> rules, RalbetecCredentials creds, CancellationToken token = default) {
            return _client.DeleteAsync<bool>("api/rules/senders", new { ids = rules }, creds.OAuthToken, creds.OAuthSecret, token);
        }

        /// <summary>
        /// A rule without an id is created; one with an id is updated, and an id the service does
        /// not know throws RuleNotFoundException.
        /// </summary>
        private Task<T> CreateUpdateRuleAsync<T>(string url, int id, T rule, RalbetecCredentials creds, CancellationToken token) {
            // Example: id 0 posts to "api/rules/senders"; id 12 puts to "api/rules/senders/12".
            if (id == 0)
                return _client.PostAsync<T>(url, rule, creds.OAuthToken, creds.OAuthSecret, token);
            return _client.PutAsync<T>(url + "/" + id, rule, creds.OAuthToken, creds.OAuthSecret, token);
        }

        private RalbetecCredentials SignedInCredentials() {
            // Gives an empty credentials object, not null, when no account is signed in, so
            // callers can read its fields without a null check.
            return _configService.GetConfig().RalbeTecAccount?.AccountCredentials ?? new RalbetecCredentials();
        }

        /// <summary>
        /// An account already in the settings keeps its name; a new one gets a random name.
        /// </summary>
        private RalbeTecAccount ToAccount(RalbeTecAccountInfo info, string password) {
            var known = _configService.GetConfig().RalbeTecAccounts.FirstOrDefault(t => string.Equals(t.Email, info.Email, StringComparison.OrdinalIgnoreCase));
            // IsActive is set true, but IsSignedIn is left false; marking the account signed in is
            // up to the caller.
            return new RalbeTecAccount() {
                AccountId = info.AccountId,
                Email = info.Email,
                Password = password,
                Name = known?.Name ?? Utils.GetRandomAccountName(),
                AccountCredentials = new RalbetecCredentials() { OAuthToken = info.OAuthToken, OAuthSecret = info.OAuthSecret },
                Quota = info.Quota,
                Usage = info.Usage,
                User = info.User,
                IsActive = true
            };
        }

        private static List<UploadedFileInfo> ToLinks(List<UploadedFileInfo> links) {
            // A null list is returned as null.
            links?.ForEach(t => t.Host = HostType.RalbeTec);
            return links;
        }

        private static CloudFolder ToFolder(ServerFolder folder) {
            var result = new CloudFolder() { Id = folder.Id, Name = folder.Name, Path = folder.Path, Modified = folder.Modified };
            // Subfolders are converted first, using recursion, so each folder's Files lists its
            // subfolders before its files. Example: folder A holding folder B and file f gives
            // A.Files = [B, f].
            result.Files.AddRange(folder.Folders.Select(ToFolder));
            result.Files.AddRange(folder.Files);
            return result;
        }
    }
}
