/*
 * Turns a three-part weight record into a date and two weight strings. A ToString builds a
 * two-line summary from them.
 */
using System;

namespace sydeLor.Model.Medications
{
    public class PatientWeight
    {
        public string InLbs { get; private set; }
        public string InKgs { get; private set; }
        public DateTime DateTaken { get; private set; }

        /// <summary>
        /// parts[0] goes through DateTime.Parse, which throws on text it cannot read. The weights
        /// in parts[1] and parts[2] are kept as given, unparsed.
        /// </summary>
        public PatientWeight(string[] parts)
        {
            DateTaken = DateTime.Parse(parts[0]);
            InLbs = parts[1];
            InKgs = parts[2];
        }

        public override string ToString()
        {
            return String.Format("Pt Wt on {0}\n{1} lb({2} kg)", DateTaken.ToShortDateString(), InLbs, InKgs);
        }
    }
}
