/*
 * Filter join operators None, And and Or, each labelled by a Description.
 */
using System.ComponentModel;

namespace BelsaZo.Filters
{
    public enum Operators
    {
        [Description("None")]
        None,
        [Description("And")]
        And,
        [Description("Or")]
        Or
    }
}
