/*
 * One medication of an incoming document (CdaMedicationFactory): name, code, dose, route, sig,
 * dates and status as the document gives them, whether it is active and why not, and the action
 * chosen for it. Selecting it marks it reviewed.
 */
using System;
using System.Collections.Generic;
using sydeLor.Model;

namespace sydeLor.ViewModel.Medications
{
    /// <summary>
    /// Holds one medication row from an incoming document, with its text fields, dates, active
    /// state, inactive reason and chosen action. The action, active state, inactive reason and
    /// reviewed flag raise change notifications when set, so bound views refresh. Selecting the row
    /// sets Reviewed, and nothing here clears it again. GetRowDetailMap turns the fields into
    /// labelled pairs for a detail display, shortening dates and joining dose quantity with unit.
    /// </summary>
    public class SourceMedicationViewModel : MedBaseVm, ISourceObject
    {
        private CcdaActions _ccdaAction;
        private string _inactiveReason;
        private bool _isActive;
        private bool _reviewed;

        /// <summary>
        /// These plain properties never call NotifyPropertyChanged, unlike the backed ones below,
        /// so values changed after binding are not announced from here.
        /// </summary>
        public string Medication { get; set; }
        public string DoseQuantity { get; set; }
        public string DoseUnit { get; set; }
        public string Route { get; set; }
        public string ProductForm { get; set; }
        public string Sig { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? StopDate { get; set; }
        public DateTime? LastFillDate { get; set; }
        public string Status { get; set; }
        public string Source { get; set; }

        public CcdaActions CcdaAction
        {
            get => _ccdaAction;
            set
            {
                _ccdaAction = value;
                NotifyPropertyChanged(nameof(CcdaAction));
            }
        }

        public string InactiveReason
        {
            get => _inactiveReason;
            set
            {
                _inactiveReason = value;
                NotifyPropertyChanged(nameof(InactiveReason));
            }
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                _isActive = value;
                NotifyPropertyChanged(nameof(IsActive));
            }
        }

        public bool Reviewed
        {
            get => _reviewed;
            set
            {
                _reviewed = value;
                NotifyPropertyChanged(nameof(Reviewed));
            }
        }

        public override bool IsSelected
        {
            get => base.IsSelected;
            set
            {
                base.IsSelected = value;
                // Only selecting counts: deselecting leaves Reviewed as it was, so a row once
                // selected stays reviewed.
                if (value) Reviewed = true;
            }
        }

        protected override Dictionary<string, string> GetRowDetailMap()
        {
            // The keys are fixed and distinct, so building the map cannot hit a duplicate key. For
            // the dose, "5" and "mg" give "5 mg", a null unit gives "5", and both null give an
            // empty string. Null dates stay null rather than becoming text.
            return new Dictionary<string, string>
            {
                {"Medication:", Medication},
                {"Sig:", Sig},
                {"Dose:", (DoseQuantity + " " + DoseUnit).Trim()},
                {"Route:", Route},
                {"Form:", ProductForm},
                {"Status:", Status},
                {"Start Date:", StartDate?.ToShortDateString()},
                {"Stop Date:", StopDate?.ToShortDateString()},
                {"Last Fill Date:", LastFillDate?.ToShortDateString()},
                {"Code:", Code},
                {"Code System:", CodeSystemName},
                {"Source:", Source},
                {"Inactive Reason:", InactiveReason}
            };
        }
    }
}
