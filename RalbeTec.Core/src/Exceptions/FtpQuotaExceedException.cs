using System;

namespace RalbeTec.Core.Exceptions
{
    /// <summary>
    /// The FTP server has no room for the upload.
    /// </summary>
    public class FtpQuotaExceedException : Exception
    {
        public FtpQuotaExceedException()
        {
        }

        public FtpQuotaExceedException(string message) : base(message)
        {
        }

        public FtpQuotaExceedException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
