using System;

namespace RalbeTec.Core.Exceptions
{
    /// <summary>
    /// The service refused the credentials or token.
    /// </summary>
    public class UnauthorizedException : Exception
    {
        public UnauthorizedException()
        {
        }

        public UnauthorizedException(string message) : base(message)
        {
        }

        public UnauthorizedException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
