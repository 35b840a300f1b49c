/*
 * Maps a model IPDate to a nullable DateTime for date controls and back, treating IPDate.MinValue
 * as "no date" both ways, so a cleared control round-trips to the sentinel.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using NORVOTRO.Model;

namespace sydeLor.Views
{
    public class DateTimeToIPDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var ipDate = value as IPDate;
            // A null value or the MinValue sentinel shows as an empty date rather than a real
            // minimum date.
            if (ipDate == null || ipDate.DateTime == IPDate.MinValue.DateTime)
                return null;
            return ipDate.DateTime;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var dt = value as DateTime?;
            if (!dt.HasValue)
                return IPDate.MinValue;
            return new IPDate(dt.Value.Year, dt.Value.Month, dt.Value.Day);
        }
    }
}
