/*
 * Checks how the actions of a reconciled allergy row exclude one another and read as text, and
 * what an ESigInfo built from a row records. Setting an action on one side may reset the other
 * side's action. The signature's identifier string tells reviewed rows from updated ones and
 * carries the encounter location.
 */
using System;
using System.Globalization;
using BEHESigService;
using sydeLor.Model;
using sydeLor.ViewModel.Allergies;
using Tests.Support;
using Xunit;

namespace Tests.sydeLor
{
    /// <summary>The actions of a reconciled row: which exclude which, how they read, and what the signature records of them.</summary>
    public class ActionCodeTests
    {
        [Fact]
        public void AnActionOnOneSideResetsAnActionTheOtherSideCannotHaveBeside()
        {
            // A new row reads as RPMS Reviewed, No Action.
            var row = new ReconciledAdverseViewModel { CausativeAgent = "PENICILLIN" };
            Assert.Equal("RPMS: Reviewed, No Action", row.Actions);

            row.RpmsActionCode = RpmsActions.Changed;
            row.CcdaActionCode = CcdaActions.Added; // adding from the document takes the place of the change
            // The RPMS change falls back to Reviewed, No Action, which the text then leaves out.
            Assert.Equal(RpmsActions.ReviewedNoAction, row.RpmsActionCode);
            Assert.Equal("CCDA: Add", row.Actions);

            row.CcdaActionCode = CcdaActions.Redundant;
            row.RpmsActionCode = RpmsActions.EnteredInError; // a redundant document item may stand beside a change
            Assert.Equal("RPMS: Entered in Error | CCDA: Do Not Add, Redundant", row.Actions);
            row.CcdaActionCode = CcdaActions.NotSignificant;
            row.RpmsActionCode = RpmsActions.Reactivate;
            // Reactivate cannot stand beside Not Significant, so the CCDA side is blanked.
            Assert.Equal(CcdaActions.Blank, row.CcdaActionCode);

            Assert.True(RpmsActions.AddOutpatient.IsOrderAction());
            Assert.False(RpmsActions.ReviewedNoAction.IsUpdateCode());
            Assert.Equal("CCDA: Do Not Add, Discontinued", CcdaActions.Discontinued.Text());
        }

        [Fact]
        public void TheSignatureRecordsReviewedRowsApartFromUpdatedOnes()
        {
            Server.Context();
            // Location 3 appears in both identifier checks below.
            StandIn.HostContext.Encounter.Location = 3;
            var reviewed = new ReconciledAdverseViewModel { AllergyId = "5", CausativeAgent = "PENICILLIN", Title = "Allergy" };
            var added = new ReconciledAdverseViewModel { AllergyId = "0", CausativeAgent = "LATEX", Title = "Allergy", CcdaActionCode = CcdaActions.Added };

            var reviewedSignature = new ESigInfo("A1", reviewed, TxSignState.Complete);
            var addedSignature = new ESigInfo("A2", added, TxSignState.Complete);

            Assert.StartsWith("A1^ADVERSE REACTION^REVIEWED^3;", reviewedSignature.ID_String);
            Assert.EndsWith("^3^Allergy^PENICILLIN", reviewedSignature.ID_String);
            // An Added action on the CCDA side makes the row UPDATED rather than REVIEWED.
            Assert.StartsWith("A2^ADVERSE REACTION^UPDATED^", addedSignature.ID_String);
            Assert.Equal("A^", addedSignature.ListItem); // an added allergy has no number yet
            Assert.Equal("CCDA: Add: LATEX", addedSignature.ItemText);
            // Signing through the signature also marks the row itself.
            addedSignature.IsSigned = true;
            Assert.True(added.IsSigned);
            Assert.Equal(ESigType.Allergy, addedSignature.ESIG_ID);
        }

        [Fact]
        public void ANewSignatureIdentifierCarriesTheHostsDateAndTime()
        {
            var id = ESigInfo.GetESIG_ID("0", "", "P");

            // After a one-character prefix come fourteen digits of local date and time, which must
            // fall within the last minute.
            var stamp = DateTime.ParseExact(id.Substring(1, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            Assert.InRange(stamp, DateTime.Now.AddMinutes(-1), DateTime.Now);
        }
    }
}
