/*
 * Lets a selector bind directly to PlanningInstruction items. Convert passes a PlanningInstruction
 * through and turns anything else into null. ConvertBack returns the item, or for any other value,
 * a new PlanningInstruction whose IEN is set to -99999.
 */
using System;
using System.Windows.Data;
using NORVOTRO.Model;

namespace NORVOTRO.Converters
{
    public class PlanningInstructionToItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            return value as PlanningInstruction;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            PlanningInstruction pi = value as PlanningInstruction;
            if (!(value is PlanningInstruction)) //  When the value is empty the type is object
            {
                pi = new PlanningInstruction();
                pi.IEN = -99999;
            }
            return pi;
        }
    }
}
