/*
 * Keeps an allergy id and a description behind private properties, which only members of this
 * class can read or set.
 */
namespace sydeLor.ViewModel.Allergies
{
    public class AllergyIssuesViewModel
    {
        private string _allergyId;
        private string _description;
        private string AllergyId
        {
            get { return _allergyId; }
            set { _allergyId = value; }
        }

        private string Description
        {
            get { return _description; }
            set { _description = value; }
        } 
    }
}
