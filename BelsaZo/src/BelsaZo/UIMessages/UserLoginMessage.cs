using RalbeTec.Core.Model.Settings;

namespace BelsaZo.UIMessages
{
    /// <summary>
    /// The signed-in user; null means signed out.
    /// </summary>
    public class UserLoginMessage
    {
        public User User { get; set; }
    }
}
