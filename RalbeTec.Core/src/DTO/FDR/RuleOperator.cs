/*
 * Operator joining rule conditions; JSON writes it by name, such as "And", and each value carries
 * Description text for EnumDescriptionTypeConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel;

namespace RalbeTec.Core.DTO.FDR
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum RuleOperator
    {
        [Description("None")] None,
        [Description("And")] And,
        [Description("Or")] Or,

    }
}
