/*
 * Holds a date while its time is edited. Convert records the bound DateTime in a field and passes
 * the value through unchanged. ConvertBack then moves the edited time onto that recorded day, so
 * Convert has to run first for the merge to happen.
 */
using System;
using System.Windows.Data;

namespace BelsaZo.Converters
{
    class TimeConverter : IValueConverter
    {
        /// <summary>
        /// Last value seen by Convert, or null when that value was null; ConvertBack returns it for
        /// a null edit.
        /// </summary>
        private DateTime? datePickerDate;
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            datePickerDate = null;
            if (value != null)
            {
                datePickerDate = (DateTime)value;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return datePickerDate;

            DateTime timePickerDate = (DateTime)value;
            if (datePickerDate.HasValue)
            {
                // When the day differs, the result keeps the recorded day and takes hour, minute
                // and second from the edit, dropping milliseconds. For example, recorded day 5
                // plus an edit of day 1 at 14:30:00 gives day 5 at 14:30:00.
                if (timePickerDate.Day != datePickerDate.Value.Day || timePickerDate.Month != datePickerDate.Value.Month || timePickerDate.Year != datePickerDate.Value.Year)
                {
                    return new DateTime(datePickerDate.Value.Year, datePickerDate.Value.Month, datePickerDate.Value.Day, timePickerDate.Hour, timePickerDate.Minute, timePickerDate.Second);
                }
            }

            return timePickerDate;
        }
    }
}
