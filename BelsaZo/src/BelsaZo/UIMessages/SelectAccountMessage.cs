using BelsaZo.Enums;
using BelsaZo.Filters;
using RalbeTec.Core.Model.Settings;

namespace BelsaZo.UIMessages
{
    /// <summary>
    /// Opens the account picker for a host or recipient, and carries the picked account back.
    /// </summary>
    public class SelectAccountMessage
    {
        public CloudType Cloud { get; set; }
        public FtpAccountType AccountType { get; set; }
        public BaseAccount CurrentAccount { get; set; }
        public BaseAccount RecipientAccount { get; set; }
    }
}
