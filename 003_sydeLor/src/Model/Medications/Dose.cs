/*
 * A single dose stored as eight '&'-separated fields in fixed order: amount, units, units per
 * dose, noun, name, drug IEN, strength, strength units. FromMString reads that layout. With
 * overwrite true it replaces every field. With overwrite false it only fills fields that are
 * empty, or zero in the case of units per dose. ToMString writes the fields back in the same
 * order. Assigning Dispense keeps DrugIen in step with the chosen drug. Key combines DrugIen and
 * Name.
 */
using System;
using System.Linq;

using MSC.VC.Common;
using MSC.VC.Common.Support;

namespace sydeLor.Model.Medications
{
    public class Dose
    {
        /// <summary>
        /// Set through Dispense so that DrugIen follows it.
        /// </summary>
        private DispenseDrug _dispense;
        public Dose(string[] parts)
        {
            // The delimiter must be set before parsing because the string overload splits on it.
            this.Delimiter = '&';
            FromMString(parts, true);
        }
        public Dose(string mString)
        {
            this.Delimiter = '&';
            FromMString(mString, true);
        }

        public Dose()
        {
            this.Delimiter = '&';
        }

        public char Delimiter { get; set; }

        
        public DispenseDrug Dispense
        {
            get => _dispense;
            set
            {
                _dispense = value;
                // Assigning null clears DrugIen.
                this.DrugIen = _dispense?.IEN;
            }
        }

        public string DoseAmount { get; set; }
        public DosageDefaults DoseDefaults { get; set; }
        public string DrugIen { get; set; }

        /// <summary>
        /// For example, DrugIen "12" and Name "ASPIRIN" give "12_ASPIRIN". When both are null the
        /// result is just "_".
        /// </summary>
        public string Key { get { return this.DrugIen + "_" + this.Name; } }

        public string Name { get; set; }

        public string Noun { get; set; }
        
        public string Strength { get; set; }
        public string StrengthUnits { get; set; }

        public string UnitAlias { get; set; }

        public string Units { get; set; }

        public double UnitsPerDose { get; set; }

        public void FromMString( string mString, bool overwrite = true)
        {
            // Splits on Delimiter, but ToMString always joins with '&'. A changed Delimiter
            // therefore does not round-trip.
            this.FromMString(mString.Split(this.Delimiter), overwrite);
        }
        /// <summary>
        /// Needs at least eight parts; fewer throws IndexOutOfRangeException.
        /// </summary>
        public void FromMString( string[] parts, bool overwrite = true)
        {
            this.DoseAmount = overwrite ? parts[0] : string.IsNullOrEmpty(DoseAmount) ? parts[0] : DoseAmount;
            this.Units = overwrite ? parts[1] : string.IsNullOrEmpty(Units) ? parts[1] : Units;
            // An empty or non-numeric third field leaves UnitsPerDose unchanged, even with
            // overwrite set. Parsing uses the current culture.
            if (double.TryParse(parts[2], out double d))
            {
                this.UnitsPerDose = overwrite ? d : UnitsPerDose == 0 ? d : UnitsPerDose;
            }
            this.Noun = overwrite ? parts[3] : string.IsNullOrEmpty(Noun) ? parts[3] : Noun;
            this.Name = overwrite ? parts[4] : string.IsNullOrEmpty(Name) ? parts[4] : Name;
            this.DrugIen = overwrite ? parts[5] : string.IsNullOrEmpty(DrugIen) ? parts[5] : DrugIen;
            this.Strength = overwrite ? parts[6] : string.IsNullOrEmpty(Strength) ? parts[6] : Strength;
            this.StrengthUnits = overwrite ? parts[7] : string.IsNullOrEmpty(StrengthUnits) ? parts[7] : StrengthUnits;
         }

        public string ToMString()
        {
            // A UnitsPerDose of zero or less is written as an empty field, which FromMString skips
            // when reading it back. "1&TAB&&..." therefore leaves UnitsPerDose unchanged.
            return string.Join("&", new string[]{ this.DoseAmount, this.Units, UnitsPerDose>0?UnitsPerDose.ToString():string.Empty,
                                          this.Noun,this.Name,this.DrugIen,this.Strength,this.StrengthUnits});
        }
        public override string ToString()
        {
            // A null name shows as an empty string.
            return this.Name ?? "";
        }
    }
}
