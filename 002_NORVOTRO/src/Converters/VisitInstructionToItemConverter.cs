/*
 * Pass-through binding for VisitInstruction items. ConvertBack builds a new instance with IEN
 * -88888 when the value is not a VisitInstruction. The parameter picks the instruction type: "OB"
 * gives OBNote and "VI" gives VisitIns. Any other parameter, or none at all, throws
 * NotImplementedException, even when the value is already a VisitInstruction.
 */
using System;
using System.Windows.Data;
using NORVOTRO.Model;

namespace NORVOTRO.Converters
{
    public class VisitInstructionToItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            return value as VisitInstruction;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            var instructionType = InstructionType.VisitIns;
            if (parameter?.ToString() == "OB")
                instructionType = InstructionType.OBNote;
            else if (parameter?.ToString() != "VI")
                throw new NotImplementedException(string.Format("Instruction Type '{0}' is not supported currently by {1}.",parameter,nameof(VisitInstructionToItemConverter)));
            
            VisitInstruction vi = value as VisitInstruction;
            if (!(value is VisitInstruction)) //  When the value is empty the type is object
            {
                vi = new VisitInstruction(instructionType);
                vi.IEN = -88888;
            }
            return vi;
        }
    }
}
