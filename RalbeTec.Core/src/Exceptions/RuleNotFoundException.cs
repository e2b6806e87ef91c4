using System;

namespace RalbeTec.Core.Exceptions
{
    /// <summary>
    /// The service does not know the rule.
    /// </summary>
    public class RuleNotFoundException : Exception
    {
        public RuleNotFoundException()
        {
        }

        public RuleNotFoundException(string message) : base(message)
        {
        }

        public RuleNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
