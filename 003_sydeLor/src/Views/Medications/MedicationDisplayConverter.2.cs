/*
 * Turns a MedicationModel into a four-line text summary for display; any other value, null
 * included, becomes an empty string, and converting back is refused.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using sydeLor.Model.Medications;

namespace sydeLor.Views.Medications
{
    public class MedicationDisplayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var med = value as MedicationModel;
            if (med != null)
            {
                // The booleans appear as YES or NO instead of True or False.
                string isChronic = med.IsChronicMedication ? "YES" : "NO"; 
                string isDispensedAsWritten = med.DispenseAsWritten ? "YES" : "NO"; 
                
                // For example, Quantity 30, DaysSupply 30, Refills 2 with both flags set gives the
                // third line "Quantity: 30 Days: 30 Refills: 2 Chronic Med: YES Dispense as
                // Written: YES".
                return string.Format("{0} {1}\n{2}\nQuantity: {3} Days: {4} Refills: {5} Chronic Med: {6} Dispense as Written: {7}\nIndication: {8}",
                    med.Name, med.Dosage, med.PatientInstructions, med.Quantity, med.DaysSupply, med.Refills, isChronic, isDispensedAsWritten, med.ClinicalIndicator);
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
