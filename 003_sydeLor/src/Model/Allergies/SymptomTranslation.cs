/*
 * Pairs a foreign symptom text with a SignSymptom, notifying on every set, even when the value is
 * unchanged.
 */
namespace sydeLor.Model.Allergies
{
    public class SymptomTranslation : BaseModel
    {
        private string _foreignSymptom;
        private SignSymptom _rpmsSymptom;

        public string ForeignSymptom
        {
            get { return _foreignSymptom; }
            set { _foreignSymptom = value; NotifyPropertyChanged("ForeignSymptom"); }
        }

        public SignSymptom RpmsSymptom
        {
            get { return _rpmsSymptom; }
            set { _rpmsSymptom = value; NotifyPropertyChanged("RpmsSymptom"); }
        }
    }
}
