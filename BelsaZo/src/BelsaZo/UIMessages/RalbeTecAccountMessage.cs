using BelsaZo.Helpers;
using RalbeTec.Core.Model.Settings;

namespace BelsaZo.UIMessages
{
    /// <summary>
    /// A linked service account added or edited.
    /// </summary>
    public class RalbeTecAccountMessage
    {
        public AccountAction Action { get; set; }
        public RalbeTecAccount Account { get; set; }
    }
}
