/*
 * Compares a nullable bool with a bool given as the converter parameter, such as "True" or
 * "False", so a control shows checked only when they match; a null value shows unchecked.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BelsaZo.Converters
{
    [ValueConversion(typeof(Nullable<bool>), typeof(bool))]
    public class HostToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool paramValue = bool.Parse(parameter.ToString());

            if (value == null)
                return false;

            return (bool)value == paramValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Write-back gives true only when the control's state equals the parameter.
            bool paramValue = bool.Parse(parameter.ToString());
            return (bool)value == paramValue;
        }
    }
}
