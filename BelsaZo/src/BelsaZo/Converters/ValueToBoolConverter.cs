/*
 * Turns a bound value into a flag: a double above 80 or any BaseAccount instance gives true, and
 * anything else gives false.
 */
using RalbeTec.Core.Model.Settings;
using System;
using System.Globalization;
using System.Windows.Data;

namespace BelsaZo.Converters
{
    public class ValueToBoolConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // Only a boxed double qualifies, so 80.0 gives false and 80.5 gives true, while an
                // int 90 falls through to false.
                if (value is double)
                {
                    return (double)value > 80;
                }
                else if (value is BaseAccount)
                {
                    return true;
                }
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
