using BelsaZo.Filters;
using RalbeTec.Core.Model.Settings;

namespace BelsaZo.UIMessages
{
    /// <summary>
    /// The account whose server files the files view shows.
    /// </summary>
    public class AccountServerMessage
    {
        public BaseAccount Account { get; set; }
        public CloudType Cloud { get; set; }
        public string ContextId { get; set; }
    }
}
