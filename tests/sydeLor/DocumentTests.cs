/*
 * Lists patient documents through XmlSvcExt from a temporary folder and reads a parsed C-CDA into
 * allergy, problem and medication view models. ListDocuments writes the files, points
 * HOST_DOCUMENTS at the folder and waits for the asynchronous listing. The first test checks the
 * parsed headers and the prior reconciliations from the BEHOCIR1 reply. The second runs the three
 * factories and the three sanity checks on their results. MedicationAndPickListTests reuses
 * ListDocuments to get a parsed document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using sydeLor.Model;
using sydeLor.Model.Document;
using sydeLor.Service;
using sydeLor.Service.Allergies;
using sydeLor.Service.Medications;
using sydeLor.Service.ProblemSupport;
using sydeLor.Service.Sanity;
using sydeLor.Service.Sanity.Allergy;
using sydeLor.Service.Sanity.Medication;
using sydeLor.Service.Sanity.Problem;
using Tests.Support;
using Xunit;

namespace Tests.sydeLor
{
    /// <summary>The patient's incoming documents: listed from the document service, then read into the document's allergies, problems and medications.</summary>
    public class DocumentTests
    {
        /// <summary>Serves the files (name, text) as patient 42's documents and lists them as the reconciliation window does.</summary>
        public static List<CdaDocumentRecord> ListDocuments(params (string Name, string Text)[] files)
        {
            // A new GUID-named folder for each call keeps one test's files out of another's
            // listing; the files go under patient 42's subfolder.
            var folder = Path.Combine(Path.GetTempPath(), "documents-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "42"));
            foreach (var file in files)
            {
                var path = Path.Combine(folder, "42", file.Name);
                File.WriteAllText(path, file.Text);
                // A fixed write time lets the listing's CreatedDate be checked exactly.
                File.SetLastWriteTime(path, new DateTime(2024, 1, 6, 9, 30, 0));
            }
            // The variable is process-wide, so it holds this call's folder when the listing starts
            // right after.
            Environment.SetEnvironmentVariable("HOST_DOCUMENTS", folder);
            List<CdaDocumentRecord> documents = null;
            using (var finished = new ManualResetEventSlim())
            {
                new XmlSvcExt().GetPatientCdaDocsAsync(d => documents = d, finished.Set, new SynchronizationContext());
                // Waits at most 10 seconds for the completion callback; on a timeout the assertion
                // fails before a null list can be returned.
                Assert.True(finished.Wait(10000));
            }
            return documents;
        }

        [Fact]
        public void DocumentsAreListedWithTheirHeadersAndPriorReconciliations()
        {
            Server.Context();
            // One prior reconciliation: id 7, a source, image 1, an allergy time of
            // 01/06/2024@09:00 and a user, with the other date pieces empty.
            Server.Replies("== BEHOCIR1 PTCCD\n7^01/05/2024@10:15^North Clinic Hospital^^1^01/06/2024@09:00^^^USER,DEMO\n");

            var documents = ListDocuments(("a-summary.xml", Ccda.Document), ("b-scan.pdf", "%PDF-1.4"));

            var summary = documents[0];
            Assert.Equal(new[] { "CCDA", "2.1", "N1", "1" }, new[] { summary.Class, summary.DocumentVersion, summary.IEN, summary.ImageIen });
            Assert.Equal("Dr. Paul Smith", summary.ResponsibleParty);
            Assert.Equal("North Clinic Hospital", summary.Source);
            Assert.Equal("01/05/2024", summary.EncounterDate);
            Assert.Equal(new DateTime(2024, 1, 6, 9, 30, 0), summary.CreatedDate);
            Assert.Equal(new[] { "Allergies", "Problems", "Medications" }, summary.TableOfContents.Select(t => t.Title));
            Assert.StartsWith("<?xml", summary.SourceXml);
            var scan = documents[1];
            // The PDF has no XML header to read, so it gets the 'External Organization' source and
            // no parsed XDocument.
            Assert.Equal(new[] { "PDF", "External Organization", "N2" }, new[] { scan.Class, scan.Source, scan.IEN });
            Assert.Null(scan.xDoc);

            // The reply's '01/06/2024@09:00' becomes a DateTime, and the empty pieces leave
            // ProblemsReconciled null.
            var prior = RpmsDataRepository.GetReconciledRecords(42).Single();
            Assert.Equal(new[] { "42" }, Server.Calls("BEHOCIR1 PTCCD"));
            Assert.Equal(new[] { "7", "North Clinic Hospital", "1", "USER,DEMO" }, new[] { prior.IEN, prior.Source, prior.ImageIEN, prior.ResponsibleParty });
            Assert.Equal(new DateTime(2024, 1, 6, 9, 0, 0), prior.AllergyReconciled);
            Assert.Null(prior.ProblemsReconciled);
        }

        [Fact]
        public void TheDocumentsAllergyProblemAndMedicationAreRead()
        {
            Server.Context();
            Server.Replies("== BEHORXFN OTCSTMT\n1^Recommended by a provider\n");
            var document = ListDocuments(("summary.xml", Ccda.Document)).Single();

            // The allergy's Source is the document's responsible party, not the organization that
            // the listing shows as the document's Source.
            var allergy = CdaAllergyFactory.BuildAll(document).Single();
            Assert.Equal(new[] { "Penicillin G", "Hives", "Moderate", "Active", "Substance", "03/01/2020", "7980", "Dr. Paul Smith" },
                new[] { allergy.CausativeAgent, allergy.Reaction, allergy.Severity, allergy.Status, allergy.DrugTitle, allergy.EffectiveTime, allergy.DrugCode, allergy.Source });
            Assert.True(allergy.IsActive);

            var problem = CdaProblemFactory.BuildAll(document).Single();
            Assert.Equal(new[] { "Asthma", "195967001", "SNOMED CT", "04/15/2019", "12/01/2023", "Active" },
                new[] { problem.ProblemText, problem.SNOMEDConceptID, problem.CodeSystemName, problem.Onset, problem.LastDate, problem.StatusText });
            Assert.True(problem.IsActive);

            var medication = CdaMedicationFactory.BuildAll(document).Single();
            Assert.Equal(new[] { "Amlodipine 5 MG Oral Tablet", "197361", "Oral", "1", "Take 1 tablet daily", "Active" },
                new[] { medication.MedicationName, medication.Code, medication.Route, medication.DoseQuantity, medication.Sig, medication.Status });
            Assert.Equal(new DateTime(2023, 1, 10), medication.StartDate);
            Assert.True(medication.IsActive);

            // The built entries go back into the document so the sanity checks see them; an empty
            // joined string means none of the three checks reported an error.
            document.SourceAdverseReactions.Add(allergy);
            document.SourceProblems.Add(problem);
            document.SourceMedications.Add(medication);
            // SanityChecker.Check finds these checks among the assembly's types, which Mono cannot
            // list (the assembly holds WPF views): each check runs here as it runs them.
            Assert.Equal("", string.Join("; ", new SanityCheckBase[] { new AllergySanity(), new ProblemSanity(), new MedicationSanity() }.SelectMany(c => c.Check(document).Errors)));
        }
    }
}
