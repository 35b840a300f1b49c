/*
 * One-way WPF converter that turns a MedicationModel into four lines of summary text. Any other
 * value, null included, yields an empty string.
 */
using System;
using System.Windows.Data;
using System.Globalization;

using sydeLor.Model.Medications;

namespace sydeLor.Views.Medications
{
    public class MedicationDisplayConverter : IValueConverter
    {
        public object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            var model = value as MedicationModel;

            if (model != null)
            {
                // Both flags print as YES or NO rather than True or False.
                string ChronicOrder = model.IsChronicMedication ? "YES" : "NO";
                string DispenseAsWritten = model.DispenseAsWritten ? "YES" : "NO";

                // Lines are name and dosage, instructions, counts and flags, then indication; for
                // example, Quantity 30, DaysSupply 30 and Refills 2 give "Quantity: 30 Days: 30
                // Refills: 2 Chronic Med: …".
                return string.Format("{0} {1}\n{2}\nQuantity: {3} Days: {4} Refills: {5} Chronic Med: {6} Dispense as Written: {7}\nIndication: {8}",
                                     model.Name, model.Dosage, model.PatientInstructions,
                                     model.Quantity, model.DaysSupply, model.Refills,
                                     ChronicOrder, DispenseAsWritten, model.ClinicalIndicator);
            }
            else
            {
                return string.Empty;
            }
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Always throws, so bindings using this converter must stay one-way.
            throw new NotSupportedException();
        }
    }
}
