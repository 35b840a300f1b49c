/*
 * Runs SchematronValidator over test documents and reads the failed-assert elements from the SVRL
 * report it returns, checking which rule ids fire under each version's rule set. A version with no
 * rule set is expected to throw FileNotFoundException. DocumentValidator.QueueValidation is
 * expected to answer at once with a null report for documents it cannot validate.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using CDACommon.Document;
using CDACommon.Validation;
using CDACommon.Validation.Validators;
using Xunit;

namespace Tests.CDACommon
{
    public class ValidationTests
    {
        private static readonly XNamespace Svrl = "http://purl.oclc.org/dsdl/svrl";

        /// <summary>
        /// Returns only the failed-assert children of the report's root, in document order. An
        /// empty array means the document passed.
        /// </summary>
        private static XElement[] FailedAsserts(string xml, string version)
        {
            var svrl = new SchematronValidator().Validate(new MemoryStream(Encoding.UTF8.GetBytes(xml)), version);
            return XDocument.Parse(svrl).Root.Elements(Svrl + "failed-assert").ToArray();
        }

        [Fact]
        public void R21DocumentIsValidatedByTheSchematronRules()
        {
            Assert.Empty(FailedAsserts(Documents.Ccda(("Allergies", "None")), "2.1"));

            // Removing the title and cutting the typeId extension to "POCD" should fire exactly
            // two asserts, in this order. The second one points at the typeId element.
            var failures = FailedAsserts(Documents.Ccda().Replace("<title>Summary of Care</title>", "").Replace("POCD_HD000040", "POCD"), "2.1");

            Assert.Equal(new[] { "a-1198-5254", "a-1198-5251" }, failures.Select(f => (string)f.Attribute("id")));
            Assert.Equal("/*[local-name()='ClinicalDocument'][1]/*[local-name()='typeId'][1]", (string)failures[1].Attribute("location"));
            Assert.Equal("This typeId SHALL contain exactly one [1..1] @extension=\"POCD_HD000040\" (CONF:1198-5251).", failures[1].Element(Svrl + "text").Value);
        }

        [Fact]
        public void R11DocumentIsValidatedByItsOwnRules()
        {
            // A template id without extension and no custodian: the same document fails one
            // different rule under each version, so the version string alone picks the rules.
            var r11 = Documents.Header("<templateId root=\"2.16.840.1.113883.10.20.22.1.1\"/>", "<title>Summary</title>", "en-US").Replace("<custodian/>", "");

            Assert.Equal(new[] { "a-5519" }, FailedAsserts(r11, "1.1").Select(f => (string)f.Attribute("id")));
            Assert.Equal(new[] { "a-1198-5252" }, FailedAsserts(r11, "2.1").Select(f => (string)f.Attribute("id")));
        }

        [Fact]
        public void VersionsWithoutRuleSetAreRefused()
        {
            Assert.Throws<FileNotFoundException>(() => FailedAsserts(Documents.Ccda(), "2.0"));
        }

        private class Document : ICdaDocument
        {
            public string Class { get; set; }
            public string DocumentVersion { get; set; }
            public string Source => "test";
            public string SourceXml => Documents.Ccda();
        }

        [Fact]
        public void DocumentsThatCannotBeValidatedAreAnsweredAtOnceWithoutReport()
        {
            // One document has class CCD and the other has version 2.0, and each is expected to be
            // refused.
            foreach (var doc in new[] { new Document { Class = "CCD", DocumentVersion = "2.1" }, new Document { Class = "CCDA", DocumentVersion = "2.0" } })
            {
                var answered = false;
                // answered is checked right after this call, so the callback must run before
                // QueueValidation returns. A non-null report would leave answered false.
                DocumentValidator.QueueValidation(doc, new SynchronizationContext(), report => answered = report == null);
                Assert.True(answered);
            }
        }
    }
}
