/*
 * The reconciliation actions: RpmsActions on the patient's own records, CcdaActions on the items
 * of the incoming document. ActionCodeExtensions gives their texts. 0 is "no action": a record
 * reviewed and left as it is (None), a document item left blank.
 */
namespace sydeLor.Model
{
    public enum RpmsActions
    {
        ReviewedNoAction,
        None = ReviewedNoAction,
        Changed,
        EnteredInError,
        Added,
        Discontinued,
        Reactivate,
        InactiveTolerableReaction,
        InactiveNoLongerAllergic,
        Renew,
        AddOutside,
        AddOutpatient
    }

    public enum CcdaActions
    {
        Blank,
        Added,
        Redundant,
        NotSignificant,
        Discontinued,
        AddedOutsideMed,
        AddedOutpatientMed
    }
}
