namespace RalbeTec.Core.DTO
{
    /// <summary>
    /// An error answer of the service: {"body":{"message":"..."}}.
    /// </summary>
    public class ServerResponse
    {
        public ServerResponseBody body { get; set; }
    }

    public class ServerResponseBody
    {
        public string message { get; set; }
    }
}
