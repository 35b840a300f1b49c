/*
 * Collapses an element when the bound value is true, and shows it for false, null or any non-bool
 * value. Unlike BoolToVisibilityConverter, it ignores the parameter. In the designer it always
 * returns Visible, and ConvertBack throws, so bindings must be one-way.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

namespace NORVOTRO.Converters
{
    public class BoolToVisibilityInverter : IValueConverter
    {
        private bool IsInDesignMode =>
            DesignerProperties.GetIsInDesignMode(new DependencyObject());

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (IsInDesignMode) return Visibility.Visible;

            var boolValue = value as bool?;
            var visibility = Visibility.Visible;
            if (boolValue.HasValue && boolValue.Value)
            {
                visibility = Visibility.Collapsed;
            }
            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
