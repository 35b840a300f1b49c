/*
 * Base class for vital readings. Subclasses set DisplayText, which ToString returns, and can use
 * Round to show values as whole numbers.
 */
namespace sydeLor.Model.Medications
{
    #region

    using System;

    #endregion

    public abstract class PatientVital
    {
        protected abstract string DisplayText { get; set; }

        public virtual DateTime DateTaken { get; set; }

        public PatientVital(string[] parts) { }

        public override string ToString()
        {
            return this.DisplayText;
        }

        /// <summary>
        /// Empty input gives 0. Otherwise the value goes through double.Parse and then
        /// Convert.ToInt32, which rounds halves to even: "70.5" gives 70 and "71.5" gives 72.
        /// </summary>
        protected virtual int Round(string input)
        {
            if (string.IsNullOrEmpty(input)) return 0;
            var value = double.Parse(input);
            return Convert.ToInt32(value);
        }
    }
}
