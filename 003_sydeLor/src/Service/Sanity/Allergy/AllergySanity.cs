/*
 * Configures the allergy section sanity check and adds one extra section rule. Entries are the act
 * entries with a specific template id inside the section found by LOINC code. Each entry passes a
 * rule requiring a non-negated observation, with three rules nested beneath it for reaction,
 * display name and status data. At section level the parsed-record count goes to
 * AllEntriesParsedRule. AllergiesHaveCausativeAgentRule inspects the already-parsed
 * SourceAdverseReactions rather than the XML.
 */
using sydeLor.Model.Document;
using sydeLor.ViewModel.Allergies;
using CDACommon.Document;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace sydeLor.Service.Sanity.Allergy
{
    public class AllergySanity : SanityCheckBase
    {
        private static class Paths
        {
            public const string DisplayName = "act/entryRelationship/observation[templateId/@root='2.16.840.1.113883.10.20.22.4.7']/value/@displayName";
            // ignore negated entries - those are flags that the entry was
            // refuted in the source document and do not represent *actual* 'no par'
            public const string ActiveEntry = "act/entryRelationship/observation[not(@negationInd='true')]";
            /// <summary>
            /// The leading .// makes XPath search all descendants of the entry, so these
            /// observations may sit at any depth within it.
            /// </summary>
            public const string Reaction1 = ".//observation[templateId/@root='2.16.840.1.113883.10.20.22.4.9']/value/@displayName";
            public const string Reaction2 = ".//observation[templateId/@root='2.16.840.1.113883.10.20.22.4.9']/text/reference/@value";
            public const string Reaction3 = ".//observation[templateId/@root='2.16.840.1.113883.10.20.22.4.9']/value/originalText/reference/@value";
            public const string Severity1 = ".//observation[templateId/@root='2.16.840.1.113883.10.20.22.4.8']/value/@displayName";
            public const string Severity2 = ".//observation[templateId/@root='2.16.840.1.113883.10.20.22.4.8']/text/reference/@value";
            public const string Severity3 = ".//observation[templateId/@root='2.16.840.1.113883.10.20.22.4.8']/value/originalText/reference/@value";
            /// <summary>
            /// Status is satisfied either by this observation's displayName or by the act's own
            /// statusCode, the two paths given to the Status rule.
            /// </summary>
            public const string ObsStatus = ".//observation[templateId/@root='2.16.840.1.113883.10.20.22.4.28']/value/@displayName";
            public const string EntryStatus = "act/statusCode/@code";
        }
        protected override string SectionName => "Allergies";

        protected override List<XmlNode> GetEntries(CdaDocumentRecord cda)
        {
            var section = GetSection(cda);
            if (section == null) 
                return new List<XmlNode>();

            // Only entries whose act carries this template id are returned; a null section gives
            // an empty list.
            var entries = section.SelectNodes("entry[act/templateId/@root='2.16.840.1.113883.10.20.22.4.30']");
            return entries.Cast<XmlNode>().ToList();
        }

        protected override XmlNode GetSection(CdaDocumentRecord cda)
        {
            // the allergies section is located by its LOINC code.
            return XmlSvc.GetSectionByCode(cda.xDoc, "48765-2");
        }

        /// <summary>
        /// Sums RecordsRepresented because one parsed reaction can stand for several source
        /// entries; for example reactions representing 2 and 1 entries give 3. A null record or
        /// list gives 0.
        /// </summary>
        private static int _getParsedRecordCount(CdaDocumentRecord cda)
        {
            var n = 0;
            if(cda?.SourceAdverseReactions == null)
                return n;

            return cda.SourceAdverseReactions.Sum(x => x.RecordsRepresented);
        }

        /// <summary>
        /// The Entry is Active rule nests the three field rules and is set with ErrorOnFailure off;
        /// each child supplies its own CustomMessage for the error text.
        /// </summary>
        protected override EntrySanityCheckRule[] EntryRules { get; } =
        {
            new XmlPathRequiredRule(Paths.ActiveEntry)
            {
                RuleAlias = "Entry is Active",
                QueryMode = XmlQueryMode.XPath,
                ErrorOnFailure = false,
                Children = new List<EntrySanityCheckRule>
                {
                    new XmlPathRequiredRule(Paths.Reaction1, Paths.Reaction2, Paths.Reaction3)
                    {
                        RuleAlias = "Reaction Info",
                        QueryMode = XmlQueryMode.XPath,
                        CustomMessage = "Entry does not contain an observation declaring the associated patient reactions"
                    },
                    new XmlPathRequiredRule(Paths.DisplayName)
                    {
                        RuleAlias = "Display Name",
                        QueryMode = XmlQueryMode.XPath,
                        CustomMessage = "Entry does not contain a display name for the type of reaction."
                    },
                    new XmlPathRequiredRule(Paths.ObsStatus, Paths.EntryStatus)
                    {
                        RuleAlias = "Status",
                        QueryMode = XmlQueryMode.XPath,
                        CustomMessage = "Entry does not contain a Status indicator."
                    }
                }
            }
        };
        /// <summary>
        /// Both section rules are listed; AllEntriesParsedRule receives the summing counter above.
        /// </summary>
        protected override SectionSanityCheckRule[] SectionRules { get; } =
        {
            new AllEntriesParsedRule(_getParsedRecordCount, "Allergy"),
            new AllergiesHaveCausativeAgentRule()
        };
    }

    /// <summary>
    /// Checks whether allergy entries contain a CausativeAgent (codified substance or Product Code)
    /// </summary>
    public class AllergiesHaveCausativeAgentRule : SectionSanityCheckRule
    {
        /// <summary>
        /// Ignores section and entries and scans the parsed reactions by position. For example,
        /// agents "Peanut", "" and " " give indices 1 and 2 and a message ending "(1, 2)". An empty
        /// list returns false with a null message.
        /// </summary>
        public override bool IsErrorState(CdaDocumentRecord cda, XmlNode section, List<XmlNode> entries, out string errorMessage)
        {
            // A null list throws rather than passing, so parsing must run before this rule is
            // evaluated.
            if (cda.SourceAdverseReactions == null)
                throw new System.InvalidOperationException("Cannot evaluate sanity checks without populated source data.");

            // Zero-based indices into SourceAdverseReactions, reported in the message.
            var invalidEntries = new List<int>();
            for (var i = 0; i < cda.SourceAdverseReactions.Count; i++)
            {
                SourceAdverseReactionViewModel reaction = cda.SourceAdverseReactions[i];
                if (string.IsNullOrWhiteSpace(reaction.CausativeAgent))
                    invalidEntries.Add(i);
            }
            
            if (invalidEntries.Count == 0)
            {
                errorMessage = null;
                return false;
            }

            errorMessage = $"Allergy entries are missing Causative Agent data ({string.Join(", ", invalidEntries)})";
            return true;
        }
    }
}
