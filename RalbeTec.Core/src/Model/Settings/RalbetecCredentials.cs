namespace RalbeTec.Core.Model.Settings
{
    /// <summary>
    /// The OAuth token and secret the service hands out at sign-in.
    /// </summary>
    public class RalbetecCredentials
    {
        public string OAuthToken { get; set; }
        public string OAuthSecret { get; set; }
    }
}
