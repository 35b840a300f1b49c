/*
 * One medication order of the patient's own record (RpmsMedicationDataProvider): the order
 * (Medication) with the name, status, code and route shown for it. A stub is an order whose
 * details are still being read.
 */
using System.Collections.Generic;
using sydeLor.Model;
using sydeLor.Model.Medications;

namespace sydeLor.ViewModel.Medications
{
    public class RPMSMedViewModel : MedBaseVm, IMayBeStub
    {
        private bool _isRecordStub;
        private string _status;

        public MedicationModel Medication { get; set; }

        public MedicationRoute Route { get; set; }

        public string Status
        {
            get => _status;
            set
            {
                _status = value;
                NotifyPropertyChanged(nameof(Status));
            }
        }

        /// <summary>The kind of order as the order list names it (OP outpatient, IP inpatient, IV, NV outside).</summary>
        public string MedicationType => Medication?.OrderTypeStr;

        public bool IsRecordStub
        {
            get => _isRecordStub;
            set
            {
                lock (this)
                {
                    _isRecordStub = value;
                    NotifyPropertyChanged(nameof(IsRecordStub));
                }
            }
        }

        protected override Dictionary<string, string> GetRowDetailMap()
        {
            return Medication?.RowDetailMap;
        }
    }
}
