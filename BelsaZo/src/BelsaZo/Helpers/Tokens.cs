/*
 * Defines internal string constants named as tokens for view services, account additions, views
 * and expiry settings. Each value is distinct, so no two names share a key.
 */
namespace BelsaZo.Helpers
{
    public class Tokens
    {
        /// <summary>
        /// Because these are const, their values are copied into each call site at compile time.
        /// Changing one therefore requires rebuilding whatever reads it, and internal limits
        /// readers to this assembly and any friend assemblies.
        /// </summary>
        internal const string FTP_VIEW_SERVICE_TOKEN = "FtpViewServiceToken";
        internal const string RECIPIENT_VIEW_SERVICE_TOKEN = "RecipientViewServiceToken";
        internal const string RALBETEC_VIEW_SERVICE_TOKEN = "RalbeTecViewServiceToken";
        internal const string SERVER_FILES_VIEW_SERVICE_TOKEN = "ServerFilesViewServiceToken";
        internal const string SELECT_RECIPIENTS_VIEW_SERVICE_TOKEN = "SelectRecipientViewServiceToken";
        internal const string SELECT_ACCOUNT_VIEW_SERVICE_TOKEN = "SelectAccountViewServiceToken";
        internal const string LOGIN_VIEW_SERVICE_TOKEN = "LoginViewServiceToken";
        internal const string VERIFY_ACCOUNT_VIEW_SERVICE_TOKEN = "VerfiyAccountViewServiceToken";
        internal const string LINKS_EXPIRY_VIEW_SERVICE_TOKEN = "LinksExpiryViewServiceToken";
        internal const string FILE_DETECTION_VIEW_SERVICE_TOKEN = "FDRViewServiceToken";
        internal const string EMAIL_SENDER_VIEW_SERVICE_TOKEN = "EmailSenderViewServiceToken";

        /// <summary>
        /// String equality is exact and case-sensitive, so RalbetecViewToken and
        /// RalbeTecViewServiceToken stay separate keys.
        /// </summary>
        internal const string ADD_FTP_ACCOUNT_TOKEN = "AddFtpAccountToken";
        internal const string ADD_RECIPIENT_ACCOUNT_TOKEN = "AddRecipientAccountToken";
        internal const string ADD_RALBETEC_ACCOUNT_TOKEN = "AddRalbeTecAccountToken";
        internal const string SERVER_FILES_VIEW_TOKEN = "ServerFilesViewToken";
        internal const string UPLOAD_FILES_VIEW_TOKEN = "UploadFilesViewToken";
        internal const string RALBETEC_VIEW_TOKEN = "RalbetecViewToken";
        internal const string EXPIRY_DATE_VIEW_SERVICE_TOKEN = "ExpiryDateViewServiceToken";
        internal const string SERVER_EXPIRY_TOKEN = "ServerExpiryToken";
    }
}
