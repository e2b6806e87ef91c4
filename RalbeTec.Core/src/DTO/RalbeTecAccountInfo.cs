using RalbeTec.Core.Model.Settings;

namespace RalbeTec.Core.DTO
{
    /// <summary>
    /// The answer to a sign-in.
    /// </summary>
    public class RalbeTecAccountInfo
    {
        public string OAuthToken { get; set; }
        public string OAuthSecret { get; set; }
        public int AccountId { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Bytes.
        /// </summary>
        public long Quota { get; set; }
        /// <summary>
        /// Bytes.
        /// </summary>
        public long Usage { get; set; }
        public User User { get; set; }
    }
}
