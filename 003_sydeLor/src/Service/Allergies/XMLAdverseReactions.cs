/*
 * Parses the allergy section of a clinical document into entries and observations.
 * AdverseReactions selects the section's entry acts that carry the given template id and builds an
 * AllergyEntry for each. An entry reads its act's effective time and status and builds one
 * AllergyObservation per observation under that act. Each observation reads its own codes and
 * resolves text through the section's narrative block. It also parses nested observations
 * recursively and folds their reaction, severity and status into its own fields. The same
 * narrative node is passed down to every level.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using sydeLor.Model.Document;
using CDACommon.Extensions;
using MSC.VC.Common.Extensions;

namespace sydeLor.Service.Allergies
{
    public class AdverseReactions
    {
        public readonly IList<AllergyEntry> Entries = new List<AllergyEntry>();

        /// <summary>
        /// Entries accumulate, so calling this twice on one instance appends the second section's
        /// entries to the first.
        /// </summary>
        public void GetAdverseReactionsInfo(XmlNode sectionNode)
        {
            var narrativeNode = sectionNode.Child("text");
            // Only entries whose act carries this template id are read; all other entries in the
            // section are ignored.
            var allergyEntries = sectionNode.SelectNodes("entry[act/templateId/@root='2.16.840.1.113883.10.20.22.4.30']");
            BuildEntries(allergyEntries, narrativeNode);
        }

        private void BuildEntries(XmlNodeList nodes, XmlNode narrativeNode)
        {
            foreach (XmlNode node in nodes)
            {
                var ar = new AllergyEntry(node, narrativeNode);
                Entries.Add(ar);
            }
        }
    }

    public class AllergyEntry
    {
        public readonly List<AllergyObservation> Observations = new List<AllergyObservation>();

        public AllergyEntry(XmlNode xml, XmlNode narrativeNode)
        {
            var eff = xml.SelectSingleNode("act/effectiveTime");
            // The high bound is preferred, then the element's own value, then the low bound; the
            // caller falls back to the document time when all of them are empty.
            EffectiveTime = eff.FirstAttr("high/@value", "value", "low/@value");
            Status = xml.Attr("act/statusCode/@code");
            // Only observations directly under the act are taken here; deeper ones are parsed by
            // AllergyObservation itself.
            var observations = xml.SelectNodes("act/entryRelationship/observation");
            foreach (XmlNode node in observations)
            {
                var obs = new AllergyObservation(node, narrativeNode);
                Observations.Add(obs);
            }
        }

        public string EffectiveTime { get; set; }
        public string Status { get; set; }
    }

    public class AllergyObservation : sydeLor.Model.IActivatable
    {
        /// <summary>
        /// Resolves narrative references against the section's text block.
        /// </summary>
        public TextReference ReferenceCode;
        /// <summary>
        /// Kept so the raw XML can be logged when the observation is inactive.
        /// </summary>
        public XmlNode SourceNode;
        /// <summary>
        /// Filled from nested entryRelationship observations, whose values are folded into this
        /// object's fields.
        /// </summary>
        public readonly List<AllergyObservation> Observations = new List<AllergyObservation>();


        public AllergyObservation(XmlNode xml, XmlNode narrativeNode)
        {
            SourceNode = xml;
            ReferenceCode = new TextReference(narrativeNode);

            // A negated observation reads no codes or agent, so CausativeAgent stays null and no
            // nested observations are parsed.
            if (xml.Attr("negationInd").EqualsI("true"))
            {
                IsActive = false;
                InactiveReason = "Adverse Reaction is flagged as a non-entry in the source (@negationInd = 'true')";
                DisplayName = "DISABLED ENTRY";
            }
            else
            {
                var value = xml.Child("value");
                CodeSystemName = value.Attr("codeSystemName");
                CodeSystem = value.Attr("codeSystem");
                Code = value.Attr("code");
                DisplayName = value.Attr("displayName");
                var playingEntity = xml.Child("participant/participantRole/playingEntity/code");
                // The playing entity's own attribute is preferred; its translation is used when
                // that attribute is missing.
                CausativeAgent = playingEntity.FirstAttr("displayName", "translation/@displayName");
                DrugCode = playingEntity.FirstAttr("code", "translation/@code");
                DrugCodeSystem = playingEntity.FirstAttr("codeSystem", "translation/@codeSystem");
                DrugCodeSystemName = playingEntity.FirstAttr("codeSystemName", "translation/@codeSystemName");


                TemplateId = xml.Attr("templateId/@root");
                // some documents may tuck the narrative location in react/sev/status, while others are at the participant level

                var refCode = StringExtensions.Coalesce(playingEntity.Attr("originalText/reference/@value"), xml.FirstAttr("text/reference/@value", "value/originalText/reference/@value"));
                // The participant's originalText reference is preferred over the observation's
                // text or value reference, and Lookup resolves the chosen reference against the
                // narrative.
                var narrative = ReferenceCode.Lookup(refCode);
                // The template id decides which fields are filled. Reaction and severity take the
                // coded display name or else the narrative text, the status template only sets
                // Status, and the allergy template searches for an agent name.
                if (TemplateId == "2.16.840.1.113883.10.20.22.4.9") // reaction observation
                {
                    Reaction = StringExtensions.Coalesce(DisplayName, narrative);
                    ReactionCode = Code;
                    ReactionCodeSystem = CodeSystem;
                    ReactionCodeSystemName = CodeSystemName;
                }
                else if (TemplateId == "2.16.840.1.113883.10.20.22.4.8") // Observation Severity Type
                {
                    Severity = StringExtensions.Coalesce(DisplayName, narrative);
                    SeverityCode = Code;
                    SeverityCodeSystem = CodeSystem;
                    SeverityCodeSystemName = CodeSystemName;
                }
                else if (TemplateId == "2.16.840.1.113883.10.20.22.4.28") // allergy status observation
                {
                    Status = DisplayName;
                }
                else if (TemplateId == "2.16.840.1.113883.10.20.22.4.7") // allergy observation
                {
                    // The agent falls back step by step: narrative text, then the value's
                    // originalText, then the playing entity's inner text. As a last resort the
                    // narrative is searched for an element whose ID contains the reference without
                    // its leading '#'.
                    if (string.IsNullOrEmpty(CausativeAgent)) CausativeAgent = narrative;
                    if (string.IsNullOrEmpty(CausativeAgent)) CausativeAgent = xml.Child("value/originalText")?.InnerText ?? "";
                    if (string.IsNullOrEmpty(CausativeAgent)) CausativeAgent = xml.Child("participant/participantRole/playingEntity")?.InnerText ?? "";
                    if (string.IsNullOrEmpty(CausativeAgent))
                    {
                        if (string.IsNullOrEmpty(refCode)) refCode = xml.FirstAttr("value/originalText/reference/@value", "text/reference/@value");
                        if (!string.IsNullOrEmpty(refCode))
                        {
                            CausativeAgent = narrativeNode.SelectSingleNode(".//*[contains(@ID, '" + refCode.TrimStart('#') + "')]")?.InnerText ?? "";
                        }
                    }
                }

                // Nested observations are parsed recursively with the same narrative node.
                var childObservations = xml.SelectNodes("entryRelationship/observation");
                foreach (XmlNode node in childObservations)
                {
                    var obs = new AllergyObservation(node, narrativeNode);
                    Observations.Add(obs);

                    // All children so far are rescanned after each addition, so severity and
                    // status end up taken from the last child that has one. The Contains check
                    // keeps a reaction from being appended twice. Example: children Hives then
                    // Rash give 'Hives, Rash'. A further 'Rash' adds nothing, and so would 'Rash'
                    // after 'Skin Rash'.
                    foreach (var data in Observations)
                    {
                        if (!string.IsNullOrEmpty(data.Severity))
                        {
                            Severity = data.Severity;
                            SeverityCode = data.SeverityCode;
                            SeverityCodeSystem = data.SeverityCodeSystem;
                            SeverityCodeSystemName = data.SeverityCodeSystemName;
                        }

                        if (!string.IsNullOrEmpty(data.Reaction))
                        {
                            if (string.IsNullOrEmpty(Reaction)) Reaction = data.Reaction;
                            else if (!Reaction.Contains(data.Reaction)) Reaction = Reaction + ", " + data.Reaction;
                            ReactionCode = data.ReactionCode;
                            ReactionCodeSystem = data.ReactionCodeSystem;
                            ReactionCodeSystemName = data.ReactionCodeSystemName;
                        }

                        if (!string.IsNullOrEmpty(data.Status)) Status = data.Status;
                    }
                }

                // The observation is inactive only when it has at least one child and every child
                // is inactive; an observation without children counts as active.
                if (Observations.Count > 0 && Observations.All(x => x.IsActive == false))
                {
                    IsActive = false;
                    InactiveReason = Observations.First(x => !string.IsNullOrEmpty(x.InactiveReason))?.InactiveReason ?? "No reason specified";
                }
                else IsActive = true;
            }
        }

        public string CausativeAgent { get; set; }
        public string Code { get; set; }
        public string CodeSystem { get; set; }
        public string CodeSystemName { get; set; }
        public string DisplayName { get; set; }
        public string DrugCode { get; set; }
        public string DrugCodeSystem { get; set; }
        public string DrugCodeSystemName { get; set; }

        public string InactiveReason { get; set; }

        public bool IsActive { get; set; }
        public string Reaction { get; set; }
        public string ReactionCode { get; set; }
        public string ReactionCodeSystem { get; set; }
        public string ReactionCodeSystemName { get; set; }
        public string Severity { get; set; }
        public string SeverityCode { get; set; }
        public string SeverityCodeSystem { get; set; }
        public string SeverityCodeSystemName { get; set; }

        public string Status { get; set; }
        public string TemplateId { get; set; }
    }
}
