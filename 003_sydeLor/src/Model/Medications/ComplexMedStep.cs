/*
 * One step of a multi-step dosing regimen, with change notification through BaseModel. Dose and
 * DoseText mirror each other: setting either one updates the other. A guard flag stops the two
 * setters from calling each other in a loop. Changes inside the Duration created by the
 * constructor are re-raised as a change of Duration itself, so anything bound to the step sees
 * them.
 */
using System.ComponentModel;

namespace sydeLor.Model.Medications
{
    public class ComplexMedStep : BaseModel
    {

        public ComplexMedStep()
        {
            this.Duration = new ComplexMedStepDuration();
            this.Duration.PropertyChanged += Duration_PropertyChanged;
            // Steps start as scheduled, not PRN.
            this.IsPRN = false;
        }

        private string _conjunction;

        public string Conjunction
        {
            get { return _conjunction; }
            set { _conjunction = value; NotifyPropertyChanged("Conjunction"); }
        }

        private Dose _dose;
        public Dose Dose
        {
            get { return _dose; }
            // Assigning a Dose copies its Name into DoseText, or null when the Dose is null.
            set {
                _dose = value;
                NotifyPropertyChanged("Dose");
                // The guard keeps the DoseText setter from replacing the Dose that was just
                // assigned with a name-only copy.
                if (!_modifyingInternally)
                {
                    _modifyingInternally = true;
                    this.DoseText = _dose?.Name;
                    _modifyingInternally = false;
                }
            }
        }

        private string _doseText;
        public string DoseText
        {
            get { return _doseText; }
            set {
                _doseText = value;
                NotifyPropertyChanged("DoseText");
                if (!_modifyingInternally)
                {
                    _modifyingInternally = true;
                    // Entering free text replaces the whole Dose with a new one that carries only
                    // the name. Amount, units, drug IEN and strength are dropped.
                    this.Dose = new Dose { Name = _doseText };
                    _modifyingInternally = false;
                }
            }
        }
        
        private ComplexMedStepDuration _duration;
        public ComplexMedStepDuration Duration
        {
            get { return _duration; }
            set { _duration = value; NotifyPropertyChanged("Duration"); }
        }
        
        private bool _isPRN;
        public bool IsPRN
        {
            get { return _isPRN; }
            set { _isPRN = value; NotifyPropertyChanged("IsPRN"); }
        }
        
        /// <summary>
        /// True only while one of the paired setters is updating its partner.
        /// </summary>
        private bool _modifyingInternally;
        
        private MedicationRoute _route;
        public MedicationRoute Route
        {
            get { return _route; }
            set { _route = value; NotifyPropertyChanged("Route"); }
        }

        private Schedule _schedule;
        public Schedule Schedule
        {
            get { return _schedule; }
            set { _schedule = value; NotifyPropertyChanged("Schedule"); }
        }

        private void Duration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Amount or Units changing raises "Duration" so bindings that show the duration as
            // text refresh.
            NotifyPropertyChanged("Duration");
        }

    }
}
