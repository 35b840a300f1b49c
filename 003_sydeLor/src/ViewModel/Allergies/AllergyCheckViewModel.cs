/*
 * One allergy issue the order check finds (ORWDXC MANUAL): its id and description. Two issues
 * with the same id and description are the same issue.
 */
namespace sydeLor.ViewModel.Allergies
{
    public class AllergyCheckViewModel
    {
        public string Id { get; set; }

        public string Description { get; set; }

        public override bool Equals(object obj)
        {
            return obj is AllergyCheckViewModel other && other.Id == Id && other.Description == Description;
        }

        public override int GetHashCode()
        {
            return (Id + "^" + Description).GetHashCode();
        }
    }
}
