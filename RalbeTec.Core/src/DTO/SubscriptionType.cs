/*
 * Subscription tiers from Free through Gold, ordinals 0 to 3; StringEnumConverter writes them to
 * JSON by name, and each carries Description text for the type converter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel;

namespace RalbeTec.Core.DTO
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SubscriptionType
    {
        [Description("Free")] Free,
        [Description("Bronze")] Bronze,
        [Description("Silver")] Silver,
        [Description("Gold")] Gold,

    }
}
