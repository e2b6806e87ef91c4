using BelsaZo.Helpers;
using RalbeTec.Core.Model.Settings;

namespace BelsaZo.UIMessages
{
    /// <summary>
    /// An FTP server to edit, or one added or edited.
    /// </summary>
    public class FtpAccountMessage
    {
        public AccountAction Action { get; set; }
        public Ftp Ftp { get; set; }
    }
}
