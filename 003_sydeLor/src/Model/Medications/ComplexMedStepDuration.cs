/*
 * The length of a dosing step, as an amount and a unit. It defaults to 1 "days". Each setter
 * raises change notification through BaseModel, and ComplexMedStep relays it. Amount is not
 * range-checked.
 */
namespace sydeLor.Model.Medications
{
    public class ComplexMedStepDuration : BaseModel
    {
        public ComplexMedStepDuration()
        {
            this.Amount = 1;
            this.Units = "days";
        }

        private int _amount;
        public int Amount
        {
            get { return _amount; }
            set { _amount = value; NotifyPropertyChanged("Amount"); }
        }

        private string _units;
        public string Units
        {
            get { return _units; }
            set { _units = value; NotifyPropertyChanged("Units"); }
        }

        public override string ToString()
        {
            // Joins the number and unit with a space, so the defaults give "1 days".
            return string.Format("{0} {1}", this.Amount, this.Units);
        }
    }
}
