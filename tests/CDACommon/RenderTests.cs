/*
 * Renders small C-CDA and CCR documents to HTML through RendererFactory and CDA2Renderer. Each
 * test checks the title, the patient line and the section content. A renderer is picked either by
 * class and version strings or by an ICdaDocument. The factory is expected to refuse classes that
 * have no renderer, and rendering is expected to leave no .tmpxml files in the temp folder.
 */
using System;
using System.IO;
using CDACommon.Document;
using CDACommon.Render;
using Xunit;

namespace Tests.CDACommon
{
    public class RenderTests
    {
        /// <summary>
        /// A minimal ICdaDocument, so GetRenderer can be handed a document whose Class chooses the
        /// renderer.
        /// </summary>
        private class Document : ICdaDocument
        {
            public string Class { get; set; }
            public string DocumentVersion { get; set; }
            public string Source => "test";
            public string SourceXml { get; set; }
        }

        /// <summary>
        /// Folder checked after rendering for leftover .tmpxml files.
        /// </summary>
        private static readonly string TempDir = Path.GetTempPath() + "GARRALIN\\RPMSEHR\\CIR\\";

        [Fact]
        public void CcdaDocumentRendersToHtml()
        {
            var html = RendererFactory.GetRenderer("CCDA", "2.1").Render(Documents.Ccda(
                ("Allergies", "<list><item>Penicillin</item></list>"),
                ("Medications", "<table><tr><td>Aspirin 81 mg</td></tr></table>")));

            Assert.Contains("<h1>Summary of Care</h1>", html);
            // The birth time 19700102 from Documents.Header is expected to appear formatted as
            // 1970-01-02.
            Assert.Contains("Patient: Jane Doe, born 1970-01-02, sex F", html);
            Assert.Contains("<h2>Allergies</h2>", html);
            Assert.Contains("<li>Penicillin</li>", html);
            Assert.Contains("<td>Aspirin 81 mg</td>", html);
            Assert.Empty(Directory.GetFiles(TempDir, "*.tmpxml"));
        }

        [Fact]
        public void OnlyTheSectionsAskedForAreKeptByTitle()
        {
            var html = RendererFactory.GetRenderer("CCDA", "2.1").Render(Documents.Ccda(
                ("Allergies", "Penicillin"), ("Medications", "Aspirin"), ("Problems", "Asthma")), new[] { "medications", "PROBLEMS" });

            Assert.DoesNotContain("Allergies", html);
            Assert.Contains("<h2>Medications</h2>", html);
            Assert.Contains("<h2>Problems</h2>", html);
        }

        [Fact]
        public void CcrDocumentRendersWithItsOwnStylesheet()
        {
            var ccr = "<ContinuityOfCareRecord xmlns=\"urn:astm-org:CCR\"><Patient><ActorID>P1</ActorID></Patient>" +
                      "<Body><Problems><Problem><Description><Text>Asthma</Text></Description></Problem></Problems></Body>" +
                      "<Actors><Actor><ActorObjectID>P1</ActorObjectID><Person><Name><CurrentName><Given>Jane</Given><Family>Doe</Family></CurrentName></Name>" +
                      "<DateOfBirth><ExactDateTime>1970-01-02T00:00:00Z</ExactDateTime></DateOfBirth><Gender><Text>Female</Text></Gender></Person></Actor></Actors></ContinuityOfCareRecord>";

            // The renderer is chosen from the document's Class "CCR" with DocumentVersion left
            // null, and Render is still given the XML itself.
            var html = RendererFactory.GetRenderer(new Document { Class = "CCR", SourceXml = ccr }).Render(ccr);

            // Name, birth date and gender sit in the Actor whose ActorObjectID matches the
            // patient's ActorID P1. Only the date part of 1970-01-02T00:00:00Z is expected.
            Assert.Contains("Patient: Jane Doe, born 1970-01-02, sex Female", html);
            Assert.Contains("<h2>Problems</h2>", html);
            Assert.Contains("<li>Asthma</li>", html);
        }

        [Fact]
        public void Cda2RendererLabelsInTheDocumentsLanguageFromItsSupportFiles()
        {
            // An empty templateIds string gives a document with no template id. The languageCode
            // es-US is expected to switch the labels to Spanish.
            var xml = Documents.Header("", "<title>Resumen</title>", "es-US", ("Alergias", "Penicilina"));

            var html = new CDA2Renderer().Render(xml);

            Assert.Contains("Paciente: Jane Doe, nacido 1970-01-02, sexo F", html);
            Assert.Contains("<h2>Alergias</h2>", html);
        }

        [Fact]
        public void DocumentClassesWithoutRendererAreRefused()
        {
            Assert.Throws<NotImplementedException>(() => RendererFactory.GetRenderer("CDA", "2"));
            // Class names are matched case-sensitively: "ccda" is refused, while "CCDA" with 2.1
            // renders in the tests above. Class "CDA" with version 2 has no renderer at all.
            Assert.Throws<NotImplementedException>(() => RendererFactory.GetRenderer("ccda", "2.1"));
        }
    }
}
