/*
 * Configures the medication section sanity check. The section is located by templateId, and
 * entries are the substanceAdministration entries carrying a given template id. No entry rules are
 * defined, so only the section-level parsed-count rule runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using sydeLor.Model.Document;

namespace sydeLor.Service.Sanity.Medication
{
    public class MedicationSanity : SanityCheckBase
    {
        protected override string SectionName => "Medications";

        protected override List<XmlNode> GetEntries(CdaDocumentRecord cda)
        {
            var nodes = GetSection(cda);
            // Without the section an empty list is returned, never null.
            if (nodes == null)
                return new List<XmlNode>();

            const string xpath = "entry[substanceAdministration/templateId/@root='2.16.840.1.113883.10.20.22.4.16']";
            var entries = nodes.SelectNodes(xpath);
            return entries.Cast<XmlNode>().ToList();
        }

        protected override XmlNode GetSection(CdaDocumentRecord cda)
        {
            var section = XmlSvc.GetSectionByTemplateId(
                cda.xDoc,
                "2.16.840.1.113883.10.20.22.2.1.1"
            );

            return section;
        }

        /// <summary>
        /// Counts SourceMedications, treating a null list as zero.
        /// </summary>
        private static int _getParsedRecordCount(CdaDocumentRecord cda)
            => cda.SourceMedications?.Count ?? 0;

        /// <summary>
        /// Empty array: individual medication entries are not checked field by field.
        /// </summary>
        protected override EntrySanityCheckRule[] EntryRules { get; } = { };

        protected override SectionSanityCheckRule[] SectionRules { get; } =
        {
            new AllEntriesParsedRule(_getParsedRecordCount, "Medications")
        };
    }
}
