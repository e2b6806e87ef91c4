/*
 * Builds display text from a name and an optional date bound together: with no date the name is
 * shown, otherwise the date is formatted. Writing back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BelsaZo.Converters
{
    public class NameToDateConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string name = (string)values[0];
            DateTime? selectedDate = (DateTime?)values[1];

            if (!selectedDate.HasValue )
                return name;

            //check if name is a date
            if (DateTime.TryParseExact(name, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                return selectedDate.Value.ToString("yyyy-MM-dd");

            // A name that is not an eight-digit year-month-day gets the full timestamp with a
            // 12-hour clock and AM/PM, always in US English whatever the binding culture.
            return selectedDate.Value.ToString("yyyy-MM-dd hh:mm:ss tt", new CultureInfo("en-US"));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
