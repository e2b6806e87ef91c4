/*
 * Declares the operations on the file-sharing service account. They cover signing in and
 * verifying, uploading and sharing files, and managing links and their expiry. They also cover the
 * account's FTP accounts and its file-attachment and email-sender rules. Logout and
 * GetLoggedInUser are synchronous; the rest return tasks. A few members take no
 * RalbetecCredentials: LoginAsync, VerifyAccountAsync, UploadFilesAsync, AddAccountAsync,
 * DeleteAccountAsync, GetAppUpdateInformationAsync and UpdateLinksAsync.
 */
using RalbeTec.Core.DTO;
using RalbeTec.Core.DTO.ESR;
using RalbeTec.Core.DTO.FDR;
using RalbeTec.Core.Model;
using RalbeTec.Core.Model.Settings;
using System;
using System.Collections.Generic;

using System.Threading;
using System.Threading.Tasks;


namespace RalbeTec.Core.Services.Interface
{
    /// <summary>
    /// Contract for the file-sharing service account: sign-in, links, files, FTP accounts and
    /// rules. Most calls take RalbetecCredentials to authorise the request.
    /// </summary>
    public interface IRalbeTecAccountService
    {
      
        Task<RalbeTecAccount> LoginAsync(string email, string password, bool isAccountVerification = false);
        /// <summary>
        /// Same inputs as LoginAsync plus updateCache, which defaults to true.
        /// </summary>
        Task<RalbeTecAccount> VerifyAccountAsync(string email, string password, bool isAccountVerification = false, bool updateCache=true);
        /// <summary>
        /// Authorises through a RalbeTecAccount rather than credentials; zipPass and expiry are
        /// optional and default to null.
        /// </summary>
        Task<List<UploadedFileInfo>> UploadFilesAsync(List<UploadMetadata> files, RalbeTecAccount account, string zipPass = null, DateTime? expiry = null, CancellationToken token=default(CancellationToken));

        Task<List<RalbeTecAccount>> GetAccountsList(RalbetecCredentials creds, CancellationToken token = default(CancellationToken));

        Task<List<UploadedFileInfo>> GetLinksAsync(RalbetecCredentials creds, CancellationToken token = default(CancellationToken));

        /// <summary>
        /// Fetches only the links whose ids are listed.
        /// </summary>
        Task<List<UploadedFileInfo>> GetMultipleLinksAsync(List<int> linkIds, RalbetecCredentials creds, CancellationToken token = default(CancellationToken));

        Task<bool> DeleteLinksAsync(List<int> links, RalbetecCredentials creds, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Synchronous and returns nothing, so callers cannot await it or inspect a result.
        /// </summary>
        void Logout(int accountId, string password, RalbetecCredentials creds);
        User GetLoggedInUser();


        Task<RalbeTecAccount> AddAccountAsync(string email, string password);

        /// <summary>
        /// Takes only the account id and a token, with no credentials parameter.
        /// </summary>
        Task<bool> DeleteAccountAsync(int accountId, CancellationToken token);
        Task<bool> DeleteAllAsync(RalbetecCredentials creds, CancellationToken token);

        Task<List<Item>> GetServerFilesAndFoldersAsync(RalbetecCredentials accountCredentials, CancellationToken token);


        Task<bool> DeleteFilesAsync(List<Item> selectedFiles, RalbetecCredentials creds, CancellationToken token);

        Task DownloadFilesAsync(string downloadPath, List<Item> selectedFiles, RalbetecCredentials creds, CancellationToken token);

        /// <summary>
        /// Returns the renamed file as an Item.
        /// </summary>
        Task<Item> RenameFileAsync(int fileId, string fileName, RalbetecCredentials accountCredentials, CancellationToken token = default(CancellationToken));

        /// <summary>
        /// The result is nullable, so a file may have no download time.
        /// </summary>
        Task<DateTime?> GetDownloadedFileDateTimeAsync(int fileId, RalbetecCredentials accountCredentials, CancellationToken token = default(CancellationToken));

        Task<AppInfo> GetAppUpdateInformationAsync( CancellationToken token = default(CancellationToken));

        /// <summary>
        /// Takes the links themselves and no credentials.
        /// </summary>
        Task UpdateLinksAsync(List<UploadedFileInfo> links, CancellationToken token = default(CancellationToken));
        /// <summary>
        /// newExpiry is nullable; the call has no cancellation token, like the two after it.
        /// </summary>
        Task<bool> UpdateBulkExpiryAsync(List<int> ids, DateTime? newExpiry, RalbetecCredentials accountCredentials);
        Task<List<UploadedFileInfo>> ChangeBulkLinksAsync(List<int> ids, RalbetecCredentials accountCredentials);
        Task<List<UploadedFileInfo>> ShareFilesAsync(List<int> ids, DateTime? expire, RalbetecCredentials accountCredentials);
        Task<FtpAccount> CreateFtpAccountAsync(FtpAccount account, RalbetecCredentials accountCredentials, CancellationToken token = default(CancellationToken));
        Task<List<FtpAccount>> GetFtpAccountsAsync(RalbetecCredentials creds, CancellationToken token= default(CancellationToken));
        /// <summary>
        /// Addresses the FTP account by id and also takes the new values.
        /// </summary>
        Task<FtpAccount> UpdateFtpAccountAsync(int accountId, FtpAccount account, RalbetecCredentials accountCredentials, CancellationToken token = default(CancellationToken));
        Task<bool> DeleteFtpAccountAsync(int accountId, RalbetecCredentials creds, CancellationToken token);

        Task<bool> DeleteAllFtpAccountsAsync(RalbetecCredentials creds, CancellationToken token);
        Task<List<FileDetectionInfo>> GetFileAttachmentRulesListAsync(RalbetecCredentials creds, CancellationToken token= default(CancellationToken));
        /// <summary>
        /// One method serves both creating and updating a rule, and returns the resulting rule.
        /// </summary>
        Task<FileDetectionInfo> CreateUpdateFileAttachmentRuleAsync(FileDetectionInfo info, RalbetecCredentials creds, CancellationToken token = default(CancellationToken));

        /// <summary>
        /// Two overloads: remove one rule by id, or several by a list of ids.
        /// </summary>
        Task<bool> DeleteFileAttachmentRulesAsync(int id, RalbetecCredentials creds, CancellationToken token = default(CancellationToken));
        Task<bool> DeleteFileAttachmentRulesAsync(List<int> rules, RalbetecCredentials creds, CancellationToken token = default(CancellationToken));

        Task<List<EmailSenderRule>> GetEmailSenderRulesAsync(RalbetecCredentials creds, CancellationToken token = default(CancellationToken));
        Task<EmailSenderRule> CreateUpdateEmailSenderRuleAsync(EmailSenderRule info, RalbetecCredentials creds, CancellationToken token = default(CancellationToken));


        /// <summary>
        /// Email-sender rules are deleted by id list only; there is no single-id overload here.
        /// </summary>
        Task<bool> DeleteEmailSenderRulesAsync(List<int> rules, RalbetecCredentials creds, CancellationToken token = default(CancellationToken));


    }
}
