/*
 * Maps a bound bool to Visible or Collapsed for one-way WPF bindings. True gives Visible, while
 * false, null or any non-bool value gives Collapsed. A converter parameter of "invert" swaps the
 * result. In the designer the result is always Visible, and ConvertBack throws.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

namespace NORVOTRO.Converters
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Checked on every call, by asking a new DependencyObject whether the designer is running.
        /// </summary>
        private bool IsInDesignMode =>
            DesignerProperties.GetIsInDesignMode(new DependencyObject());

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (IsInDesignMode) return Visibility.Visible;

            var boolValue = value as bool?;
            var visibility = Visibility.Collapsed;
            if (boolValue.HasValue && boolValue.Value)
            {
                visibility = Visibility.Visible;
            }
            // support inverting the value
            if (parameter?.ToString() == "invert")
                visibility = visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
