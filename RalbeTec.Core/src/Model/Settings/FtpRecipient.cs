namespace RalbeTec.Core.Model.Settings
{
    /// <summary>
    /// A login on an FTP host that is handed to mail recipients with the links.
    /// </summary>
    public class FtpRecipient : BaseAccount
    {
        /// <summary>
        /// Name of the owning Ftp host.
        /// </summary>
        public string ReferencedHostName { get; set; } = "";
        public string Host { get; set; }
    }
}
