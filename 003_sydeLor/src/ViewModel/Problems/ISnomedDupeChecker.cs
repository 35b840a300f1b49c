/*
 * Finds whether another of the patient's problems already carries a SNOMED concept, and tells the
 * user which one; the problem section does it for its problem dialog.
 */
namespace sydeLor.ViewModel.Problems
{
    public interface ISnomedDupeChecker
    {
        bool IsSnomedDuplicate(string conceptId, out RpmsProblemRecord existingRecord, string ienToIgnore = null);

        void ShowDuplicateWarning(RpmsProblemRecord duplicate);
    }
}
