/*
 * Picks a brush for a status value: green when its text is exactly Online, red for null or any
 * other value; ConvertBack throws, so it works one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace BelsaZo.Converters
{
    public class StatusToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Brushes.Red;

            // The match is ordinal and case-sensitive on ToString, so "online" or " Online" still
            // gives red.
            if (!value.ToString().Equals("Online"))
                return Brushes.Red;

            return Brushes.Green;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
