using RalbeTec.Core.Model.Settings;
using System.Collections.Generic;

namespace BelsaZo.UIMessages
{
    /// <summary>
    /// The recipients to pick from for sharing server files, and the one picked.
    /// </summary>
    public class RecipientsListMessage
    {
        public List<FtpRecipient> Recipients { get; set; } = new List<FtpRecipient>();
        public FtpRecipient SelectedRecipient { get; set; }
    }
}
