/*
 * One item of a problem quick-pick list (BGOSNOPR GETITEMS): its SNOMED concept and description,
 * frequency, status, narrative, rank, qualifiers and group; CanUse is false when the patient
 * already has the concept, IsSelected marks it picked.
 */
namespace sydeLor.Model
{
    public class PickListItemRecord : BaseModel
    {
        private bool _isSelected;
        private bool _canUse = true;

        public string IEN { get; set; }
        public string SNOMEDDesc { get; set; }
        public string SNOMEDDescID { get; set; }
        public string SNOMEDConceptID { get; set; }
        public int Freq { get; set; }
        public string Status { get; set; }
        public string UserNarrative { get; set; }
        public string Rank { get; set; }
        public string Qualifiers { get; set; }
        public string Group { get; set; }
        public string DisplayValue { get; set; }

        public bool CanUse
        {
            get { return _canUse; }
            set { _canUse = value; NotifyPropertyChanged(nameof(CanUse)); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; NotifyPropertyChanged(nameof(IsSelected)); }
        }
    }
}
