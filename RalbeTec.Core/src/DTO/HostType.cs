/*
 * Storage host kinds; unlike SubscriptionType and RuleOperator, it has no Description attributes
 * or JSON converter.
 */
using System.ComponentModel;

namespace RalbeTec.Core.DTO
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum HostType
    {
        FTP,
        RalbeTec,
        GoogleDrive,
        OneDrive,
        DropBox,

    }
}
