/*
 * XAML markup extension that turns an enum type into an array of members, for use as a list source
 * in the UI. Each member pairs an enum value with its Description attribute text, or with its name
 * when there is no attribute.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Markup;

namespace BelsaZo.MarkupExtensions
{
    //Use this extension to load enum dynamically.
    //
    //Just add following tag to the window element of the window.
    //xmlns:enumConvertor="clr-namespace:BelsaZo.MarkupExtensions"
    //
    // Use Description attribute to parse the Enum attribute to string.
    //
    public class EnumerationExtension : MarkupExtension
    {
        public class EnumerationMember
        {
            public string Description { get; set; }
            public object Value { get; set; }
        }

        private Type _enumType;
        public EnumerationExtension(Type enumType)
        {
            if (enumType == null)
                throw new ArgumentNullException("enumType");

            EnumType = enumType;
        }

        public Type EnumType
        {
            get { return _enumType; }
            private set
            {
                if (_enumType == value)
                    return;

                // A nullable enum such as Color? is unwrapped to Color, so both forms are
                // accepted; any type that is not an enum throws.
                var enumType = Nullable.GetUnderlyingType(value) ?? value;

                if (enumType.IsEnum == false)
                    throw new ArgumentException("Type must be an Enum.");

                _enumType = enumType;
            }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Enum.GetValues returns the defined values sorted by their underlying values, so the
            // array follows that order.
            var enumValues = Enum.GetValues(EnumType).Cast<object>();

            return enumValues.Select(enumValue => new EnumerationMember
            {
                Value = enumValue,
                Description = GetDescription(enumValue)
            })
                .ToArray();
        }

        private string GetDescription(object enumValue)
        {
            // The field is looked up by the value's name. When the field has no
            // DescriptionAttribute, the name itself is returned, so an unannotated member Red
            // shows as "Red".
            return EnumType
                    .GetField(enumValue.ToString())
                    .GetCustomAttributes(typeof(DescriptionAttribute), false)
                    .FirstOrDefault() is DescriptionAttribute descriptionAttribute ? descriptionAttribute.Description : enumValue.ToString();
        }
    }
}
