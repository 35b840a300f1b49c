/*
 * Binds an enum property to radio-button style bools. Convert gives true when the value equals the
 * enum member named by the string parameter. ConvertBack returns that member when true comes
 * in and leaves the source alone for false. A missing parameter, or a value that is not a defined
 * member, gives UnsetValue.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace NORVOTRO.Converters
{
  public class EnumToBooleanConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      string checkValue = parameter as string;
      if (checkValue == null)
        return DependencyProperty.UnsetValue;

      if (!Enum.IsDefined(value.GetType(), value))
        return DependencyProperty.UnsetValue;

      object enumValue = Enum.Parse(value.GetType(), checkValue);

      return enumValue.Equals(value);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      string parameterString = parameter as string;
      if (parameterString == null)
        return DependencyProperty.UnsetValue;

      if (value is bool && !(bool)value)
        return Binding.DoNothing;

      return Enum.Parse(targetType, parameterString);
    }
  }
}
