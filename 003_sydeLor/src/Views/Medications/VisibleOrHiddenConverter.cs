/*
 * Maps a bool to Visibility for one-way bindings: true gives Visible and false gives Hidden, which
 * still keeps the element's layout space.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace sydeLor.Views.Medications
{
    public class VisibleOrHiddenConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            // The value is cast directly, so the binding source must supply a bool.
            bool parsedValue = (bool)value;
            if ( parsedValue )
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Hidden;
            }
        }

        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            // Conversion back is unsupported, so bindings must be one-way.
            throw new NotSupportedException();
        }
        #endregion
    }
}
