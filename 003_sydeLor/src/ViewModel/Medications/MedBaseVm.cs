/*
 * Base view model for a medication row, holding code, code system and name, with a selection flag
 * and a matching rule used to pair medications from different sources. Selection changes raise a
 * notification only when the value actually changes.
 */
using sydeLor.Model;
using MSC.VC.Common.Extensions;
using System.Collections.Generic;
using System.Diagnostics;
namespace sydeLor.ViewModel.Medications {
    [DebuggerDisplay("Medication: '{MedicationName}' Selected: {IsSelected}")]
    public class MedBaseVm : DetailViewModel, IMatchable, ISelectable {
        protected bool _isSelected;

        public virtual string Code { get; set; }
        public virtual string CodeSystemName { get; set; }
        public virtual string CodeSystemOID { get; set; }
        public virtual bool IsSelected {
            get {
                return _isSelected;
            }
            set {
                // Skipping equal values avoids raising notifications that change nothing.
                if (_isSelected == value) return;
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }
        public virtual string MedicationName { get; set; }
        /// <summary>
        /// A match needs either the same non-empty Code together with an equal code system OID or
        /// name, or the same non-empty medication names, each compared case-insensitively through
        /// EqualsI. Example: equal codes with different OIDs and names still match if the
        /// medication names are equal. Anything that is not a MedBaseVm never matches.
        /// </summary>
        public virtual bool IsMatch(IMatchable other) {
            var baseVm = other as MedBaseVm;
            if (baseVm != null) {
                // if we have code and code system match, call it a match
                if (!string.IsNullOrEmpty(this.Code) &&
                    this.Code.EqualsI(baseVm.Code) &&
                    (this.CodeSystemOID.EqualsI(baseVm.CodeSystemOID)
                        || this.CodeSystemName.EqualsI(baseVm.CodeSystemName)))
                    return true;

                // otherwise, we need names for it to be a potential match
                if (string.IsNullOrEmpty(this.MedicationName) || string.IsNullOrEmpty(baseVm.MedicationName))
                    return false;

                // are the names a match?
                if (this.MedicationName.EqualsI(baseVm.MedicationName))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Returns null, so this type supplies no detail rows of its own.
        /// </summary>
        protected override Dictionary<string, string> GetRowDetailMap() {
            return null;
        }
    }
}
