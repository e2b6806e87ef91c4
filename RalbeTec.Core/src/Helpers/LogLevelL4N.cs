/*
 * Log levels numbered 1 to 5 in alphabetical order, so a larger number does not mean greater
 * severity.
 */
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace RalbeTec.Core.Helpers
{
    public enum LogLevelL4N
    {
        DEBUG = 1,
        ERROR = 2,
        FATAL = 3,
        INFO = 4,
        WARN = 5,
    }
}
