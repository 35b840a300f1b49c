/*
 * Builds a height reading from parts in the order date taken, inches, centimeters. It formats
 * DisplayText like "Pt Ht on <date> 70 in (178 cm)", with both values rounded to whole numbers by
 * PatientVital.Round.
 */
namespace sydeLor.Model.Medications
{
    #region

    using System;

    #endregion

    public class PatientHeight : PatientVital
    {
        public PatientHeight(string[] parts)
            : base(parts)
        {
            // DateTime.Parse uses the current culture and throws on text it cannot read.
            this.DateTaken = DateTime.Parse(parts[0]);
            this.InInches = parts[1];
            this.InCms = parts[2];

            this.DisplayText = string.Format(
                "Pt Ht on {0} {1} in ({2} cm)", 
                this.DateTaken.ToShortDateString(), 
                this.Round(this.InInches), 
                this.Round(this.InCms));
        }

        public string InCms { get; private set; }

        public string InInches { get; private set; }

        protected override string DisplayText { get; set; }
    }
}
