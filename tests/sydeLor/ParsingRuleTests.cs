/*
 * Checks the reading rules beneath import. These cover XML cleaning, document kind and version
 * from template ids, header fallbacks, section lookup, the date formats, the pieces of a prior
 * reconciliation, the entries the problem, allergy and medication factories inactivate or merge,
 * and the sanity checks. Most tests edit the sample Ccda.Document by string replacement and read
 * the result through Read, so each expectation rests on one small change to a known document.
 */
using System;
using System.Linq;
using sydeLor.Model;
using sydeLor.Model.Document;
using sydeLor.Service;
using sydeLor.Service.Allergies;
using sydeLor.Service.Medications;
using sydeLor.Service.ProblemSupport;
using sydeLor.Service.Sanity;
using sydeLor.Service.Sanity.Allergy;
using sydeLor.Service.Sanity.Problem;
using sydeLor.Util;
using Xunit;

namespace Tests.sydeLor
{
    /// <summary>The rules the reading rests on: document kinds, sections and header fields, dates, the entries a section skips or merges, and the sanity rules.</summary>
    public class ParsingRuleTests
    {
        /// <summary>
        /// Wraps raw XML in a document record with fixed IEN and image values, which is all the
        /// factories and sanity checks here read.
        /// </summary>
        private static CdaDocumentRecord Read(string xml) => new CdaDocumentRecord { IEN = "N1", ImageIen = "1", xDoc = new FlatXml(xml) };

        /// <summary>
        /// Swaps the sample's single template id for the given ones and lists the result as a
        /// document to read its version. The template ids alone decide the version: with the
        /// 2014-06-09 extension it is "2.0", with no extension "1.1", and with the extra root in
        /// front "1.0".
        /// </summary>
        private static string Version(string templateIds)
        {
            var xml = Ccda.Document.Replace("<templateId root=\"2.16.840.1.113883.10.20.22.1.1\" extension=\"2015-08-01\"/>", templateIds);
            return DocumentTests.ListDocuments(("summary.xml", xml)).Single().DocumentVersion;
        }

        [Fact]
        public void DocumentsAreCleanedAndTheirKindVersionAndHeaderRead()
        {
            Tests.Support.Server.Context();
            // Listing documents makes server calls, so an empty reply set is queued.
            Tests.Support.Server.Replies("");
            // Text before the declaration and the trailing CRLF are dropped, and both &nbsp; and
            // &#xA0; become plain spaces: "&nbsp;b&#xA0;" gives " b ".
            Assert.Equal("<?xml version=\"1.0\"?><a> b </a>", XmlSvcExt.CleanXmlDocument("  junk<?xml version=\"1.0\"?><a>&nbsp;b&#xA0;</a>\r\n"));
            Assert.Equal("2.0", Version("<templateId root=\"2.16.840.1.113883.10.20.22.1.1\" extension=\"2014-06-09\"/>"));
            Assert.Equal("1.1", Version("<templateId root=\"2.16.840.1.113883.10.20.22.1.1\"/>"));
            Assert.Equal("1.0", Version("<templateId root=\"2.16.840.1.113883.10.20.1\"/><templateId root=\"2.16.840.1.113883.10.20.22.1.1\" extension=\"2015-08-01\"/>"));
            // A template id that matches no known kind reads as "Unsupported".
            Assert.Equal("Unsupported", new XmlSvcExt().GetDocumentType(new FlatXml("<ClinicalDocument xmlns=\"urn:hl7-org:v3\"><templateId root=\"1.2.3\"/></ClinicalDocument>")));

            // Without a responsible party the author names the document; without the encounter's organisation, the author's does.
            var bare = new FlatXml(Ccda.Document.Substring(0, Ccda.Document.IndexOf("<componentOf>")) + "</ClinicalDocument>");
            Assert.Equal("", XmlSvc.GetResponsibleParty(bare));
            Assert.Equal("Ann Author", XmlSvc.GetAssignedAuthorResponsibleParty(bare));
            Assert.Equal("North Clinic", XmlSvc.GetDocumentSource(bare));
            // The cut document has no section with this code, so the lookup returns null rather
            // than failing.
            Assert.Null(XmlSvc.GetSectionByCode(bare, "48765-2"));

            // A section found by its code when it carries no template id.
            var untemplated = Read(Ccda.Document.Replace("<templateId root=\"2.16.840.1.113883.10.20.22.2.5.1\"/>", ""));
            Assert.Null(XmlSvc.GetSectionByTemplateId(untemplated.xDoc, "2.16.840.1.113883.10.20.22.2.5.1"));
            // Building problems still finds the untemplated section.
            Assert.Equal("Asthma", CdaProblemFactory.BuildAll(untemplated).Single().ProblemText);
        }

        [Fact]
        public void DocumentDatesAreReadInTheirFormats()
        {
            // Time and offset are dropped, and the date is shown as MM/dd/yyyy.
            Assert.Equal("01/05/2024", XmlSvc.FormatEffectiveTime("20240105101500-0500"));
            Assert.Equal("01/05/2024", XmlSvc.FormatEffectiveTime("20240105"));
            Assert.Equal("2024", XmlSvc.FormatEffectiveTime("2024")); // a year alone is no US Realm date: shown as it came
            Assert.Equal("", XmlSvc.FormatEffectiveTime(null));
            // Minutes precision is enough. 10:15 is kept as written and not shifted by the -0500
            // offset.
            Assert.Equal(new DateTime(2024, 1, 5, 10, 15, 0), USRealmDateTime.ToDateTime("202401051015-0500"));
            Assert.Null(USRealmDateTime.ToDateTime("Jan 5"));
            Assert.Equal("03:15:09 PM", DateTimeConverter.FormatTime("20240105151509-0500")); // the time kept, its offset dropped

            // Both the 7-digit "3240105.1015" form and the eight-digit form parse to the same kind
            // of DateTime.
            Assert.True("3240105.1015".TryToDateTime(out var fileMan) && fileMan == new DateTime(2024, 1, 5, 10, 15, 0));
            Assert.True("20240105".TryToDateTime(out var realm) && realm == new DateTime(2024, 1, 5));
            Assert.False("not a date".TryToDateTime(out var none));
            // A failed parse leaves the out value at DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, none);

            // A prior reconciliation of ten pieces carries the new entry's number before the responsible party.
            var prior = new ReconciliationEvent("7^01/05/2024@10:15^North^^1^^^01/07/2024@09:00^12^USER,DEMO");
            // NewIEN and the responsible party are the ninth and tenth pieces. The encounter date
            // is the date part of the second piece.
            Assert.Equal(new[] { "12", "USER,DEMO", "01/05/2024" }, new[] { prior.NewIEN, prior.ResponsibleParty, prior.EncounterDate });
            // Read from the eighth piece, "01/07/2024@09:00".
            Assert.Equal(new DateTime(2024, 1, 7, 9, 0, 0), prior.MedicationsReconciled);
        }

        [Fact]
        public void AProblemWhoseTextIsALoneSeparatorIsReadInactiveAndTheProblemsAfterItAreStillRead()
        {
            // Cuts out the first problem act entry, from its opening tag through its closing
            // </entry>.
            var entry = Ccda.Document.Substring(Ccda.Document.IndexOf("<entry><act><templateId root=\"2.16.840.1.113883.10.20.22.4.3\"/>"));
            entry = entry.Substring(0, entry.IndexOf("</entry>") + "</entry>".Length);
            // A copy whose display name is just "|" is inserted ahead of the original, so two
            // problems are read.
            var problems = CdaProblemFactory.BuildAll(Read(Ccda.Document.Replace(entry, entry.Replace("displayName=\"Asthma\"", "displayName=\"|\"") + entry)));
            Assert.Equal(2, problems.Count);
            Assert.False(problems[0].IsActive);
            Assert.Equal("Asthma", problems[1].ProblemText);
        }

        [Fact]
        public void EntriesThatStandForNothingAreReadInactiveAndRepeatedAllergiesMerged()
        {
            // Replacing the problem's code with 55607006 makes it read as "No Problems" and
            // inactive.
            var noProblems = CdaProblemFactory.BuildAll(Read(Ccda.Document.Replace("code=\"195967001\"", "code=\"55607006\""))).Single();
            Assert.Equal("No Problems", noProblems.ProblemText);
            Assert.False(noProblems.IsActive);
            var placeholder = CdaProblemFactory.BuildAll(Read(Ccda.Document.Replace("displayName=\"Asthma\"", "displayName=\"Problem\""))).Single();
            Assert.False(placeholder.IsActive);
            // Of "Asthma | asthma" only the part before the separator is kept.
            var piped = CdaProblemFactory.BuildAll(Read(Ccda.Document.Replace("displayName=\"Asthma\"", "displayName=\"Asthma | asthma\""))).Single();
            Assert.Equal("Asthma", piped.ProblemText);
            var resolved = CdaProblemFactory.BuildAll(Read(Ccda.Document.Replace("<statusCode code=\"active\"/><effectiveTime><low value=\"20190415\"/>", "<statusCode code=\"completed\"/><effectiveTime><low value=\"20190415\"/>"))).Single();
            // A completed status is read as inactive, with the status named in the reason.
            Assert.Equal("Problem statusCode is 'Completed'", resolved.InactiveReason);

            var negated = CdaAllergyFactory.BuildAll(Read(Ccda.Document.Replace("<observation><templateId root=\"2.16.840.1.113883.10.20.22.4.7\"/>", "<observation negationInd=\"true\"><templateId root=\"2.16.840.1.113883.10.20.22.4.7\"/>"))).Single();
            Assert.False(negated.IsActive);
            // A negated allergy's agent is replaced by its inactive reason.
            Assert.Equal(negated.InactiveReason, negated.CausativeAgent);
            var entry = Ccda.Document.Substring(Ccda.Document.IndexOf("<entry><act><templateId root=\"2.16.840.1.113883.10.20.22.4.30\"/>"));
            entry = entry.Substring(0, entry.IndexOf("</entry>") + "</entry>".Length);
            // The allergy entry is followed by a copy whose reaction is Rash. The two merge into
            // one allergy that lists both reactions and counts two records.
            var twice = CdaAllergyFactory.BuildAll(Read(Ccda.Document.Replace(entry, entry + entry.Replace("Hives", "Rash")))).Single();
            Assert.Equal("Hives, Rash", twice.Reaction);
            Assert.Equal(2, twice.RecordsRepresented);

            var notTaken = CdaMedicationFactory.BuildAll(Read(Ccda.Document.Replace("<substanceAdministration>", "<substanceAdministration negationInd=\"true\">"))).Single();
            // A negated medication is renamed "DISABLED ENTRY" and read inactive.
            Assert.Equal("DISABLED ENTRY", notTaken.Medication);
            Assert.False(notTaken.IsActive);
            var finished = CdaMedicationFactory.BuildAll(Read(Ccda.Document.Replace("<substanceAdministration><templateId root=\"2.16.840.1.113883.10.20.22.4.16\"/><statusCode code=\"active\"/>", "<substanceAdministration><templateId root=\"2.16.840.1.113883.10.20.22.4.16\"/><statusCode code=\"completed\"/>"))).Single();
            Assert.Equal("Refer To Source Document", finished.Status); // a status the document does not back up is not taken
        }

        [Fact]
        public void SanityRulesNameWhatAnEntryOrSectionLacks()
        {
            // Removes the allergy's reaction observation, the one holding Hives, and strips the
            // statusCode from the observation that follows the second template.
            var xml = Ccda.Document.Replace("<entryRelationship><observation><templateId root=\"2.16.840.1.113883.10.20.22.4.9\"/><value xsi:type=\"CD\" code=\"247472004\" displayName=\"Hives\"/></observation></entryRelationship>", "")
                .Replace("<entryRelationship><observation><templateId root=\"2.16.840.1.113883.10.20.22.4.4\"/><statusCode code=\"completed\"/>", "<entryRelationship><observation><templateId root=\"2.16.840.1.113883.10.20.22.4.4\"/>");
            var document = Read(xml);
            document.SourceAdverseReactions.AddRange(CdaAllergyFactory.BuildAll(document));
            // An agent of only whitespace counts as missing.
            document.SourceAdverseReactions[0].CausativeAgent = " ";

            Assert.Equal(new[]
            {
                "Allergy entries are missing Causative Agent data (0)",
                "Allergies[0]: Entry does not contain an observation declaring the associated patient reactions"
            }, new AllergySanity().Check(document).Errors);
            // Only allergies were added to the record, so problem sanity counts 0 read against the
            // document's 1. It also names the missing status code by its path.
            Assert.Equal(new[]
            {
                "The number of Problem records found by CIR (0) does not match the number of records in the source document (1)",
                "Problems[0]: Missing XML Data: Status Code (/entry/act/entryRelationship/observation/statusCode/@code)"
            }, new ProblemSanity().Check(document).Errors);
        }
    }
}
