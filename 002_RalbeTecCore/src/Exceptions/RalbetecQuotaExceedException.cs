using System;

namespace RalbeTec.Core.Exceptions
{
    /// <summary>
    /// The upload does not fit in the account's free space.
    /// </summary>
    public class RalbetecQuotaExceedException : Exception
    {
        public RalbetecQuotaExceedException()
        {
        }

        public RalbetecQuotaExceedException(string message) : base(message)
        {
        }

        public RalbetecQuotaExceedException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
