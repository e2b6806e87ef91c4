using RalbeTec.Core.DTO;

namespace RalbeTec.Core.Model.Settings
{
    /// <summary>
    /// The signed-in user of the file-sharing service.
    /// </summary>
    public class User
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public SubscriptionType Subscription { get; set; }
    }
}
