/*
 * Builds a patient weight vital from a string array holding the date taken, pounds and kilograms,
 * plus a display line with rounded values.
 */
using System;

namespace sydeLor.Model.Medications
{
    public class PatientWeight : PatientVital
    {
        public PatientWeight(string[] parts)
            : base(parts)
        {
            // DateTime.Parse throws FormatException on an unreadable date, and fewer than three
            // parts throws IndexOutOfRangeException.
            DateTaken = DateTime.Parse(parts[0]);
            InLbs = parts[1];
            InKgs = parts[2];
            DisplayText = String.Format("Pt Wt on {0} {1} lb ({2} kg)", DateTaken.ToShortDateString(),
                                        Round(InLbs),
                                        Round(InKgs));
        }

        public string InKgs { get; private set; }

        public string InLbs { get; private set; }
        protected override string DisplayText { get; set; }
    }
}
