/*
 * Sent-date periods with Description labels; Custom is labelled as specifying a date range.
 */
using System.ComponentModel;

namespace BelsaZo.Filters
{
    public enum SentStatus
    {
        [Description("Last 30 Days")]
        Last30Days,
        [Description("Last 3 Months")]
        Last3Months,
        [Description("Last 6 Months")]
        Last6Months,
        [Description("Specify Date Range")]
        Custom
    }
}
