/*
 * TypeConverter that turns enum values into display strings for bindings. It uses the member's
 * DescriptionAttribute text when present and its name otherwise. Every other conversion is left to
 * EnumConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace RalbeTec.Core.DTO
{
    /// <summary>
    /// Shows an enum member by its Description attribute, else by its name.
    /// </summary>
    public class EnumDescriptionTypeConverter : EnumConverter
    {
        public EnumDescriptionTypeConverter(Type type) : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null)
            {
                // GetField finds nothing for a combined flags value or an undefined number,
                // because their ToString is not a single member name. Those values fall back to
                // EnumConverter.
                FieldInfo fi = value.GetType().GetField(value.ToString());
                if (fi != null)
                    return fi.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
