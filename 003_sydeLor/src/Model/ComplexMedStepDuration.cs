/*
 * Describes a step's duration as an amount and a unit, raising change notifications on both so
 * bound controls update.
 */
namespace sydeLor.Model
{
    public class ComplexMedStepDuration : BaseModel
    {
        private int _amount;
        private string _units;

        public int Amount
        {
            get
            {
                return _amount;
            }
            set
            {
                _amount = value;
                NotifyPropertyChanged("Amount");
            }
        }

        public string Units
        {
            get
            {
                return _units;
            }
            set
            {
                _units = value;
                NotifyPropertyChanged("Units");
            }
        }

        public ComplexMedStepDuration() : base()
        {
            // A new instance starts as 1 day, and ToString then gives "1 days" because the units
            // text is never adjusted to the amount.
            Amount = 1;
            Units = "days";
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", Amount, Units);
        }
    }
}
