/*
 * Configures the sanity check for the problem section of an imported document. The section is
 * found by its LOINC code, and only entries whose act holds an observation with a specific
 * template id are kept. Each entry goes through a nested rule tree. An outer rule requires a value
 * without nullFlavor and an inner one requires a non-negated observation, both set with
 * ErrorOnFailure off. Five field rules sit beneath them. At section level, AllEntriesParsedRule
 * receives a function returning how many problems were parsed into the record.
 */
using sydeLor.Model.Document;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace sydeLor.Service.Sanity.Problem
{
    public class ProblemSanity : SanityCheckBase
    {
        /// <summary>
        /// XPath expressions used by the entry rules; those beginning with act/ are written
        /// relative to an entry node, the others are rooted at /entry.
        /// </summary>
        public static class Paths
        {
            public const string Act = "act";
            public const string EntryRelationship = "act/entryRelationship";
            public const string ObservationNotNegated = "act/entryRelationship/observation[not(@negationInd='true')]";
            /// <summary>
            /// Matches only value elements lacking a nullFlavor attribute, so an observation whose
            /// value is null-flavored yields no node.
            /// </summary>
            public const string ObservationNotDummy = "act/entryRelationship/observation/value[not(@nullFlavor)]";
            public const string ProblemID = "/entry/act/entryRelationship/observation/text/reference/@value";
            public const string StatusCode = "/entry/act/entryRelationship/observation/statusCode/@code";
            /// <summary>
            /// The four effective-time paths cover low and high bounds on either the observation or
            /// the enclosing act; all four are given to the single Effective Time rule.
            /// </summary>
            public const string TimeLow1 = "act/entryRelationship/observation/effectiveTime/low";
            public const string TimeLow2 = "act/effectiveTime/low";
            public const string TimeHigh1 = "act/entryRelationship/observation/effectiveTime/high";
            public const string TimeHigh2 = "act/effectiveTime/high";
            public const string ProbDisplayName = "/entry/act/entryRelationship/observation/value/@displayName";
            public const string ProbTranslationName = "/entry/act/entryRelationship/observation/value/translation/@displayName";
            public const string ProbOriginalText = "/entry/act/entryRelationship/observation/value/originalText";
            public const string ProbTextLookup = "/entry/act/entryRelationship/observation/text/reference/@value";
            public const string ProbCodeLookup = "/entry/act/entryRelationship/observation/code/translation/originalText/reference/@value";
            public const string ProbValueLookup = "/entry/act/entryRelationship/observation/value/translation/originalText/reference/@value";
            public const string CodeSystem1 = "/entry/act/entryRelationship/observation/value/@codeSystem";
            public const string CodeSystem2 = "/entry/act/entryRelationship/observation/value/translation/@codeSystem";
            public const string Code1 = "/entry/act/entryRelationship/observation/value/@code";
            public const string Code2 = "/entry/act/entryRelationship/observation/value/translation/@code";
        }

        protected override string SectionName => "Problems";

        protected override List<XmlNode> GetEntries(CdaDocumentRecord cda)
        {
            var section = GetSection(cda);
            return GetEntriesFromSection(section);
        }

        /// <summary>
        /// GetEntriesFromSection handles a null result here, so a document without this section
        /// produces an empty entry list rather than an exception.
        /// </summary>
        protected override XmlNode GetSection(CdaDocumentRecord cda)
        {
            // get the section based on document code (agnostic of OID)
            return XmlSvc.GetSectionByCode(cda.xDoc, "11450-4");
        }

        /// <summary>
        /// A record whose SourceProblems list was never filled counts as zero parsed problems.
        /// </summary>
        private static int _getParsedRecordCount(CdaDocumentRecord cda)
            => cda.SourceProblems?.Count ?? 0;

        private List<XmlNode> GetEntriesFromSection(XmlNode section)
        {
            if (section == null)
                return new List<XmlNode>();

            // Entries are returned only when their act/entryRelationship/observation carries this
            // template id; entries of other shapes in the section are left out.
            var problemNodes = section.SelectNodes("entry[act/entryRelationship/observation/templateId/@root='2.16.840.1.113883.10.20.22.4.4']");
            return problemNodes.Cast<XmlNode>().ToList();
        }

        /// <summary>
        /// Created once per instance. The outer two rules are configured with ErrorOnFailure off,
        /// and the five field rules nested beneath them each name the candidate paths for one
        /// field.
        /// </summary>
        protected override EntrySanityCheckRule[] EntryRules { get; } =
        {
            new XmlPathRequiredRule(Paths.ObservationNotDummy)
            {
                RuleAlias = "Observation Not a Dummy Record",
                QueryMode = XmlQueryMode.XPath,
                ErrorOnFailure = false,
                Children = new List<EntrySanityCheckRule>
                {
                    new XmlPathRequiredRule(Paths.ObservationNotNegated)
                    {
                        RuleAlias = "Observation Not Negated",
                        QueryMode = XmlQueryMode.XPath,
                        ErrorOnFailure = false,
                        Children = new List<EntrySanityCheckRule>
                        {
                            new XmlPathRequiredRule(Paths.StatusCode)
                            {
                                RuleAlias = "Status Code"
                            },
                            new XmlPathRequiredRule(Paths.TimeLow1, Paths.TimeHigh1, Paths.TimeLow2, Paths.TimeHigh2)
                            {
                                RuleAlias = "Effective Time"
                            },
                            new XmlPathRequiredRule(Paths.ProbDisplayName, Paths.ProbTranslationName, Paths.ProbOriginalText, Paths.ProbCodeLookup, Paths.ProbTextLookup, Paths.ProbValueLookup)
                            {
                                RuleAlias = "Problem Text"
                            },
                            new XmlPathRequiredRule(Paths.CodeSystem1, Paths.CodeSystem2)
                            {
                                RuleAlias = "Code System"
                            },
                            new XmlPathRequiredRule(Paths.Code1, Paths.Code2)
                            {
                                RuleAlias = "Problem Code"
                            }
                        }
                    }
                }
            }
        };

        /// <summary>
        /// The only section-level check, given the static parsed-problem counter and the label
        /// Problem.
        /// </summary>
        protected override SectionSanityCheckRule[] SectionRules { get; } =
        {
           new AllEntriesParsedRule(_getParsedRecordCount, "Problem")
        };
    }
}
