using System;

namespace BelsaZo.Services.RalbetecApi
{
    /// <summary>
    /// The upload does not fit in the service account's free space.
    /// </summary>
    public class RalbetecQuotaExceedException : Exception
    {
        public RalbetecQuotaExceedException(string message) : base(message)
        {
        }
    }
}
