/*
 * A row of the reconciled medications: the order as it will be saved (Medication), the patient's
 * own order it stands for (RPMSRecord), the actions taken on either side and whether it is
 * signed. An action on the document's side that excludes one on the patient's side resets that
 * to Reviewed, No Action, and the other way round.
 */
using System.Collections.Generic;
using sydeLor.Model;
using sydeLor.Model.Medications;

namespace sydeLor.ViewModel.Medications
{
    public class ReconciledMedicationsViewModel : MedBaseVm, IReconciledObject
    {
        private CcdaActions _ccdaActionCode = CcdaActions.Blank;
        private RpmsActions _rpmsActionCode = RpmsActions.ReviewedNoAction;
        private bool _isSigned;
        private MedicationModel _medication;
        private string _status;

        public MedicationModel Medication
        {
            get => _medication;
            set
            {
                _medication = value;
                NotifyPropertyChanged(nameof(Medication));
                NotifyPropertyChanged(nameof(MedicationName));
            }
        }

        public override string MedicationName => Medication?.Name;

        public RPMSMedViewModel RPMSRecord { get; set; }

        /// <summary>The order an order action placed (new, changed, renewed or discontinued).</summary>
        public MedsOrder MedsOrder { get; set; }

        /// <summary>What the renewal of the order takes (set when it is renewed).</summary>
        public MedsOrderRenewalFields RenewFields { get; set; }

        /// <summary>The reason chosen when the order is discontinued.</summary>
        public NORVOTRO.Model.StringId DiscontinueReason { get; set; }

        public string Status
        {
            get => _status;
            set
            {
                _status = value;
                NotifyPropertyChanged(nameof(Status));
            }
        }

        public string Actions
        {
            get
            {
                if (CcdaActionCode == CcdaActions.Blank) return RpmsActionCode.Text();
                if (RpmsActionCode == RpmsActions.ReviewedNoAction) return CcdaActionCode.Text();
                return RpmsActionCode.Text() + " | " + CcdaActionCode.Text();
            }
        }

        public CcdaActions CcdaActionCode
        {
            get => _ccdaActionCode;
            set
            {
                _ccdaActionCode = value;
                if (_ccdaActionCode.ExcludesRpmsCode())
                    RpmsActionCode = RpmsActions.ReviewedNoAction;
                NotifyPropertyChanged(nameof(CcdaActionCode));
                NotifyPropertyChanged(nameof(Actions));
            }
        }

        public RpmsActions RpmsActionCode
        {
            get => _rpmsActionCode;
            set
            {
                _rpmsActionCode = value;
                if (_rpmsActionCode.ExcludesCcdaCode(CcdaActionCode))
                    CcdaActionCode = CcdaActions.Blank;
                NotifyPropertyChanged(nameof(RpmsActionCode));
                NotifyPropertyChanged(nameof(Actions));
            }
        }

        public bool IsSigned
        {
            get => _isSigned;
            set
            {
                _isSigned = value;
                NotifyPropertyChanged(nameof(IsSigned));
            }
        }

        protected override Dictionary<string, string> GetRowDetailMap()
        {
            return Medication?.RowDetailMap;
        }
    }
}
