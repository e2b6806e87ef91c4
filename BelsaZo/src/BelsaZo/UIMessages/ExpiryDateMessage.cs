using System;

namespace BelsaZo.UIMessages
{
    /// <summary>
    /// The expiry picked in the links expiry view; null removes the expiry.
    /// </summary>
    public class ExpiryDateMessage
    {
        public DateTime? Expiry { get; set; }
    }
}
