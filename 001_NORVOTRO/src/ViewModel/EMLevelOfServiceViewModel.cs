/*
 * Wraps one EMLevelOfService model so a view can bind to it. Each property reads and writes
 * straight through to the model and raises a change notification on set. No copy is kept, so edits
 * land on the object passed to the constructor, and Model returns that same object.
 */
using NORVOTRO.Base;
using NORVOTRO.Model;

namespace NORVOTRO.ViewModel
{
    public class EMLevelOfServiceViewModel : BaseViewModel
    {
        #region Data
        private readonly EMLevelOfService _model;
        #endregion

        #region Constructor

        public EMLevelOfServiceViewModel(EMLevelOfService model)
        {
            // The model is not null-checked, so a null model makes every getter and setter throw a
            // NullReferenceException.
            _model = model;
        }

        #endregion

        #region Public Members

        public EMPatientType PatientType
        {
            get { return _model.PatientType; }
            set
            {
                _model.PatientType = value;
                NotifyPropertyChanged("PatientType");
            }
        }

        public string HistoryAndExam
        {
            get
            {
                return _model.HistoryAndExam;
            }

            set
            {
                _model.HistoryAndExam = value;
                NotifyPropertyChanged("HistoryAndExam");
            }
        }

        public string Complexity
        {
            get
            {
                return _model.Complexity;
            }

            set
            {
                _model.Complexity = value;
                NotifyPropertyChanged("Complexity");
            }
        }

        public string ApproxTime
        {
            get
            {
                return _model.ApproxTime;
            }

            set
            {
                _model.ApproxTime = value;
                NotifyPropertyChanged("ApproxTime");
            }
        }

        
        public string CPTCode
        {
            get
            {
                return _model.CPTCode;
            }

            set
            {
                _model.CPTCode = value;
                NotifyPropertyChanged("CPTCode");
            }
        }

        /// <summary>
        /// Lets a caller read the edited values, such as IsSelected, straight from the model.
        /// Changes made directly on the model raise no notification here, so a bound view will not
        /// refresh for them.
        /// </summary>
        public EMLevelOfService Model { get { return _model; } }

        public bool IsSelected
        {
            get { return _model.IsSelected; }
            set
            {
                _model.IsSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }
        #endregion
    }
}
