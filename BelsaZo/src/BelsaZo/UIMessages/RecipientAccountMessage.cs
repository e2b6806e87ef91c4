using BelsaZo.Helpers;
using RalbeTec.Core.Model.Settings;

namespace BelsaZo.UIMessages
{
    /// <summary>
    /// An FTP recipient to edit, or one added or edited.
    /// </summary>
    public class RecipientAccountMessage
    {
        public AccountAction Action { get; set; }
        public FtpRecipient Recipient { get; set; }
    }
}
