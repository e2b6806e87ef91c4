/*
 * Remembers the date last shown by a binding; on write-back it keeps the new day but restores the
 * remembered hour, minute and second when they differ, and a null gives back the remembered date.
 * The memory is one field per converter instance, so bindings sharing an instance share it.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BelsaZo.Converters
{
    public class DateConverter : IValueConverter
    {
        DateTime? timePickerDate;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            timePickerDate = null;
            if (value != null)
            {
                timePickerDate = (DateTime)value;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return timePickerDate;

            var dateSelected = (DateTime)value;
            // Example: a remembered 14:30:00 and a picked day at 00:00:00 give that day at
            // 14:30:00; milliseconds are not carried over.
            if (timePickerDate.HasValue && (dateSelected.Hour != timePickerDate.Value.Hour
                || dateSelected.Minute != timePickerDate.Value.Minute || dateSelected.Second != timePickerDate.Value.Second))
            {
                return new DateTime(dateSelected.Year, dateSelected.Month, dateSelected.Day, timePickerDate.Value.Hour, timePickerDate.Value.Minute, timePickerDate.Value.Second);
            }

            return dateSelected;
        }
    }
}
