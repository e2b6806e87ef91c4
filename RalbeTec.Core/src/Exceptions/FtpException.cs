/*
 * Exception for failed FTP operations, with the three usual constructors; FtpClient throws it and
 * converts other failures into it.
 */
using System;

namespace RalbeTec.Core.Exceptions
{
    /// <summary>
    /// An FTP command failed.
    /// </summary>
    public class FtpException : Exception
    {
        public FtpException()
        {
        }

        public FtpException(string message) : base(message)
        {
        }

        public FtpException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
