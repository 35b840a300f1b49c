/*
 * Checks the helpers the repositories build on, case by case. Dates are read in slash and FileMan
 * forms, StringId equality and the text helpers are tested on single inputs, and problem statuses
 * map between codes and values in both directions. One test sends a problem row through
 * UpdateProblem only to see how it is built.
 */
using System.Collections.Generic;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Util;
using Tests.Support;
using Xunit;

namespace Tests.NORVOTRO
{
    /// <summary>The parsing and building rules the repositories rest on.</summary>
    public class RecordRuleTests
    {
        [Fact]
        public void ImpreciseDatesReadEveryFormAndKeepWhatIsKnown()
        {
            Assert.Equal("03/15/2020", IPDate.ToIPDate("3/15/2020").Display);
            Assert.Equal("03/2020", IPDate.ToIPDate("3/2020").Display);
            Assert.Equal("2020", IPDate.ToIPDate("2020").Display);
            Assert.Equal("03/2020", IPDate.ToIPDate("3200300").Display); // FileMan, unknown day
            // A time part after the point is dropped from the display.
            Assert.Equal("03/15/2020", IPDate.ToIPDate("3200315.1430").Display);
            Assert.True(IPDate.ToIPDate("3/2020").Imprecise);
            Assert.False(IPDate.ToIPDate("3/15/2020").Imprecise);
            Assert.Equal(3200300, IPDate.ToIPDate("3/2020").ToFMDate());
            // An impossible day or month, or empty text, gives null rather than a date.
            Assert.Null(IPDate.ToIPDate("2/30/2020"));
            Assert.Null(IPDate.ToIPDate("13/2020"));
            Assert.Null(IPDate.ToIPDate(""));
            // Within the same year, a year-only date sorts before a month-and-year date.
            Assert.True(IPDate.Compare(IPDate.ToIPDate("2020"), IPDate.ToIPDate("1/2020")) < 0);
            Assert.Equal("03/01/2020", IPDate.ToIPDate("2/29/2020").IPAddDays(1).Display);
        }

        [Fact]
        public void TwoStringIdsWithTheSameNameAndIdAreEqual()
        {
            // Equality ignores the case of the name but not the id.
            Assert.True(StringId.Equals(new StringId("CLINIC A", 12), new StringId("clinic a", 12)));
            Assert.False(StringId.Equals(new StringId("CLINIC A", 12), new StringId("CLINIC A", 13)));
        }

        [Fact]
        public void TextHelpersFollowTheirRules()
        {
            // The line break becomes one space before the cut to 4, so "ab\r\ncd" gives "ab cd",
            // cut to "ab c".
            Assert.Equal("ab c", "ab\r\ncd".MaxStr(4));
            // A trailing line break leaves an empty last entry, while ToStr ends each line with
            // "\r\n".
            Assert.Equal(new List<string> { "a", "b", "" }, "a\r\nb\r\n".ToList());
            Assert.Equal("a\r\nb\r\n", new List<string> { "a", "b" }.ToStr());
            Assert.Equal(7, "x".ToIntDef(7));
            // Without a default, unreadable text gives -1.
            Assert.Equal(-1, "".ToLongDef());
            Assert.Equal("abc", "a-b-c".RemoveInvalidChars("-"));
            Assert.Equal("x", "x=1".TextBefore("="));
            Assert.Equal("1", "x=1".TextAfter("="));
            // A missing separator gives empty text.
            Assert.Equal("", "x=1".TextAfter("#"));
        }

        [Fact]
        public void ProblemRowsAreBuiltAndReadByTheirRules()
        {
            Server.Context();
            Server.Replies("== BGOPROB1 EDIT\n1\n");
            var stub = ProblemRecord.FromStubData(new[] { "12^SHORTNESS OF BREATH^267036007^786.00" })[0];
            Assert.Same(ProblemStatus.Episodic, stub.Status); // no status piece
            Assert.False(stub.IsEyeRelated);
            Assert.Same(ProblemStatus.PersonalHx, ProblemStatus.FromCode("PERSONAL HISTORY"));
            // Any unknown code falls back to Episodic, the same status a stub with no status piece
            // gets.
            Assert.Same(ProblemStatus.Episodic, ProblemStatus.FromCode("unknown"));

            var problem = new ProblemRecord
            {
                IEN = 12, ProblemID = "SIT-12", ProviderText = "knee pain", Laterality = "261665006",
                AsthmaControl = "WELL CONTROLLED", Status = ProblemStatus.PersonalHx, IsPersonalHistory = true,
                Qualifiers = { new QualifierRecord { Type = "C", IEN = 4, SNOMEDConceptID = "255604002", Term = "" } }
            };
            ProblemRepos.UpdateProblem(problem);

            // Personal history goes as inactive with class P; unspecified laterality as ""; an
            // asthma row when a control is set; a qualifier without a term as deleted.
            Assert.Equal(new[] { "42 | 12 | 7 | [P^^^knee pain^^1^^Inactive^P^12^^0^^0 ; A^^WELL CONTROLLED^0 ; Q^C^4^255604002^0^^1]" }, Server.Calls("BGOPROB1 EDIT"));
        }

        [Fact]
        public void TheStatusCodeOfPersonalHistoryReadsBackAsPersonalHistory()
        {
            // PersonalHx's own code must map back to PersonalHx.
            Assert.Same(ProblemStatus.PersonalHx, ProblemStatus.FromCode(ProblemStatus.PersonalHx.Code));
        }
    }
}
