/*
 * Link filter options by expiry, each with a Description label; the All member's label reads "All
 * Links".
 */
using System.ComponentModel;

namespace BelsaZo.Filters
{
    public enum ExpiryStatus
    {
        [Description("Expired Links")]
        Expired,
        [Description("Not Expired Links")]
        NotExpired,
        [Description("Expiry Set")]
        ExpirySet,
        [Description("No Expiry Set")]
        NoExpirySet,
        [Description("All Links")]
        All
    }
}
