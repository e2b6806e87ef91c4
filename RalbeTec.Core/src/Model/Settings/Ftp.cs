namespace RalbeTec.Core.Model.Settings
{
    /// <summary>
    /// An FTP server the user uploads to.
    /// </summary>
    public class Ftp : BaseAccount
    {
        public int Port { get; set; } = 21;
        public string Protocol { get; set; }
    }
}
