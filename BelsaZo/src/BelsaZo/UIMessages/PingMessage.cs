namespace BelsaZo.UIMessages
{
    /// <summary>
    /// Result of one check whether the service can be reached.
    /// </summary>
    public class PingMessage
    {
        public bool IsPingSucceed { get; set; }
    }
}
