/*
 * Checks the infobutton URLs that URLBuilder makes from caret-separated TAG=value strings for
 * MedlinePlus, UpToDate and ClinicalKey. Every builder is made the same way: empty server replies,
 * a context patient aged 45 and female, and a fixed account table. The tests check the code system
 * chosen for each code type, how text is encoded, and the empty answer when there is nothing to
 * search for.
 */
using System.Collections.Generic;
using System.Net;
using EvviMex;
using StandIn;
using Tests.Support;
using Xunit;

namespace Tests.EvviMex
{
    public class URLBuilderTests
    {
        /// <summary>
        /// INFO_BUTTON's ACCT7 shows up as the UpToDate organization id and in the ClinicalKey
        /// path.
        /// </summary>
        private static readonly Dictionary<string, string> Accounts = new Dictionary<string, string> { { "INFO_BUTTON", "ACCT7" }, { "ED_BUTTON", "" } };

        private static string Build(string tags) => Builder(tags).BuildURL(Accounts);

        private static URLBuilder Builder(string tags)
        {
            // Every RPC gets an empty reply. The age and sex set next appear in every URL as
            // age.v.v=45 and administrativeGenderCode.c=F.
            Server.Replies("");
            Server.Context();
            HostContext.Patient.Age = 45;
            HostContext.Patient.Sex = "F";
            // The last two arguments come back joined as 1|3 in the UpToDate
            // assignedAuthorizedPerson id.
            return new URLBuilder(tags, "1", "3");
        }

        [Fact]
        public void MedlinePlusUrlCarriesTheCodeNameAndPatient()
        {
            // LANG=SPANISH becomes languageCode es and the space in the name becomes +. E11.9 goes
            // under ...6.3, while 250.00 in the theory below goes under ...6.103.
            Assert.Equal("http://apps.nlm.nih.gov/medlineplus/services/mpconnect.cfm?mainSearchCriteria.v.cs=2.16.840.1.113883.6.3&mainSearchCriteria.v.c=E11.9"
                + "&mainSearchCriteria.v.dn=Diabetes+mellitus&informationRecipient.languageCode.c=es&age.v.u=a&age.v.v=45&patientPerson.administrativeGenderCode.c=F",
                Build("SYSTEM=MEDLINEPLUS^TYPE=ICD^CODE=E11.9^NAME=Diabetes mellitus^TEXT=^LANG=SPANISH"));
        }

        [Fact]
        public void UpToDateUrlCarriesTheAccountSiteAndUserAfterItsAuthorisationCheck()
        {
            // The check's request goes to a closed port of this machine and fails; the builder reports it and goes on.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
            var url = Build("SYSTEM=UPTODATE^TYPE=SNOMED^CODE=195967001^NAME=Asthma^TEXT=");
            Assert.Equal("http://uptodate.com/hl7/infobutton?mainSearchCriteria.v.cs=2.16.840.1.113883.6.96&mainSearchCriteria.v.c=195967001&mainSearchCriteria.v.dn=Asthma"
                + "&age.v.u=a&age.v.v=45&patientPerson.administrativeGenderCode.c=F&representedOrganization.id.root=ACCT7&assignedAuthorizedPerson.id.root=1|3", url);
            Assert.Contains(Dialogs.Shown, m => m.Contains("Error in CheckU2DAuth"));
        }

        [Fact]
        public void ClinicalKeyUrlAsksForAMedicationReviewWhenTheDrugHasNoCode()
        {
            // With no code, the URL asks for a medication list review. The name loses its star and
            // all but its first word, so "*Toradol 15 Mg/ml Injection" gives dn=Toradol.
            var builder = Builder("SYSTEM=CLINICALKEY^TYPE=NDC^CODE=^NAME=*Toradol 15 Mg/ml Injection^TEXT=");
            Assert.Equal("http://www.elsinfobutton.com/info/ACCT7?performer=PROV&taskContext.c.c=MLREV&taskContext.v.dn=Medication+list+review&mainSearchCriteria.v.dn=Toradol"
                + "&age.v.u=a&age.v.v=45&patientPerson.administrativeGenderCode.c=F", builder.BuildURL(Accounts));
            // The NDC type marks the item as a medication.
            Assert.True(builder.IsMed);
            Assert.Equal("ClinicalKey Connect URL", builder.TraceLogText);
        }

        /// <summary>
        /// A SNOMED tag outranks the ICD code and an RXCUI outranks the NDC code. A LOINC alone
        /// serves for a lab, and a lab with only text goes under ...11.76 as a display name.
        /// </summary>
        [Theory]
        [InlineData("TYPE=ICD^CODE=250.00", "mainSearchCriteria.v.cs=2.16.840.1.113883.6.103&mainSearchCriteria.v.c=250.00&")]
        [InlineData("TYPE=ICD^CODE=250.00^SNOMED=44054006", "mainSearchCriteria.v.cs=2.16.840.1.113883.6.96&mainSearchCriteria.v.c=44054006&")]
        [InlineData("TYPE=CPT^CODE=99213", "mainSearchCriteria.v.cs=2.16.840.1.113883.6.12&mainSearchCriteria.v.c=99213&")]
        [InlineData("TYPE=NDC^CODE=0002-1433^RXCUI=198211", "mainSearchCriteria.v.cs=2.16.840.1.113883.6.88&mainSearchCriteria.v.c=198211&")]
        [InlineData("TYPE=LAB^LOINC=2345-7", "mainSearchCriteria.v.cs=2.16.840.1.113883.6.1&mainSearchCriteria.v.c=2345-7&")]
        [InlineData("TYPE=LAB^TEXT=glucose", "mainSearchCriteria.v.cs=2.16.840.1.113883.11.76&mainSearchCriteria.v.dn=glucose&")]
        public void CodesGoUnderTheirCodeSystems(string tags, string criteria)
        {
            Assert.Equal("http://apps.nlm.nih.gov/medlineplus/services/mpconnect.cfm?" + criteria + "age.v.u=a&age.v.v=45&patientPerson.administrativeGenderCode.c=F",
                Build("SYSTEM=MEDLINEPLUS^" + tags));
        }

        [Fact]
        public void SearchTextAndNameAreEncodedInTheQuery()
        {
            // & is encoded as %26. NAME gives a dn ahead of the code system and TEXT gives a
            // second dn after it.
            Assert.Equal("http://apps.nlm.nih.gov/medlineplus/services/mpconnect.cfm?mainSearchCriteria.v.dn=Salt+%26+water&mainSearchCriteria.v.cs=2.16.840.1.113883.11.76&mainSearchCriteria.v.dn=sodium+%26+potassium&"
                + "age.v.u=a&age.v.v=45&patientPerson.administrativeGenderCode.c=F", Build("SYSTEM=MEDLINEPLUS^TYPE=LAB^NAME=Salt & water^TEXT=sodium & potassium"));
        }

        [Fact]
        public void NothingToSearchForGivesNoUrl()
        {
            // A lab with empty text and no code or name yields an empty string instead of a URL.
            Assert.Equal("", Build("SYSTEM=MEDLINEPLUS^TYPE=LAB^TEXT="));
        }
    }
}
