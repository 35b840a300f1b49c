/*
 * Wraps one level-of-service model for display, exposing its fields read-only. It raises
 * OnEMLevelOfServiceSelected whenever the row becomes selected, so a listener learns which row was
 * chosen.
 */
using NORVOTRO.Base;
using NORVOTRO.Model;

namespace NORVOTRO.ViewModel
{
    public class EMLevelOfServiceViewModel : BaseViewModel
    {
        private readonly EMLevelOfService _model;
        private bool _isSelected;
        public string ApproxTime { get => _model.ApproxTime; }
        public string Complexity { get => _model.Complexity; }
        public string CPTCode { get => _model.CPTCode; }
        public string HistoryAndExam { get => _model.HistoryAndExam; }
        public EMPatientType PatientType { get => _model.PatientType; }
        public delegate void EMLevelOfServiceSelected(EMLevelOfServiceViewModel emLevelOfService);
        public event EMLevelOfServiceSelected OnEMLevelOfServiceSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
                // The event fires only when the value is true, and only after the change
                // notification. Deselecting raises nothing, and setting true again fires the event
                // again.
                if (value) OnEMLevelOfServiceSelected?.Invoke(this);
            }
        }

        public EMLevelOfServiceViewModel(EMLevelOfService model)
        {
            _model = model;
        }
    }
}
