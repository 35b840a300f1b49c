using System;
using System.Globalization;
using System.Windows.Data;
using NORVOTRO.Model;

namespace NORVOTRO.Converters
{
  /// <summary>
  /// When added to the combobox binding path ensures the result is item, not null
  ///  if the selected item returned null.  This will eliminate the combo displaying
  ///  the datamember binding.
  /// </summary>
  public class VisitInstructionToItemConverter : System.Windows.Data.IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var valueItem = value as VisitInstruction;
        return valueItem;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Returns a marker item instead of null, so the binding never pushes a null back to the
        // source.
        var valueItem = value as VisitInstruction ?? new VisitInstruction { IEN = -88888 };
        return valueItem;
    }
  }
}
