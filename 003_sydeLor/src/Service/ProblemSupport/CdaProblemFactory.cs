/*
 * Turns the problems section of an imported clinical document into SourceProblemRecord objects.
 * BuildAll finds the section by its template ID, falling back to its section code, and keeps only
 * entries whose act wraps a problem observation. It passes each entry to BuildFromEntry together
 * with the section's narrative text. BuildFromEntry reads text, dates, status and coding, trying
 * several XML locations in a fixed order for each one. It sets InactiveReason for placeholders,
 * missing text or a non-active status, and IsActive just means no reason was set. Inactive records
 * are still returned, so callers filter on IsActive.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml;
using sydeLor.Model.Document;
using sydeLor.ViewModel.Problems;
using CDACommon.Document;
using CDACommon.Extensions;
using MSC.VC.Common.Extensions;
using LogService = MSC.VC.Common.Service.Logging.LogService;
using MessageService = CDACommon.Service.Message.MessageService;
using PerformanceTrack = CDACommon.Debug.PerformanceTrack;
using Utility = MSC.VC.Common.Utility;

namespace sydeLor.Service.ProblemSupport
{
    public static class CdaProblemFactory
    {
        /// <summary>
        /// Returns an empty list when neither lookup finds a problems section. Any exception is
        /// reported and ends the loop, and the records built up to that point are still returned.
        /// </summary>
        public static List<SourceProblemRecord> BuildAll(CdaDocumentRecord cdaDoc)
        {
            using (PerformanceTrack.Track("DEFAULT"))
            {
                var doc = cdaDoc.xDoc;
                var problems = new List<SourceProblemRecord>();
                try //This routine is a new version of older routines and needs to recover a list even a bad list.
                {
                    LogService.Debug($"Parsing Problem records from document ImageIen '{cdaDoc.ImageIen}', IEN '{cdaDoc.IEN}'");
                    var problemsSection = XmlSvc.GetSectionByTemplateId(doc, "2.16.840.1.113883.10.20.22.2.5.1");
                    if (problemsSection == null)
                    {
                        LogService.Debug("Document does not contain a Problems section identified by OID '2.16.840.1.113883.10.20.22.2.5.1'");
                        // Fallback for documents whose problems section has the section code but
                        // not the template ID.
                        problemsSection = XmlSvc.GetSectionByCode(doc, "11450-4");
                        if (problemsSection == null)
                        {
                            LogService.Debug("Document does not contain a Problems section identified by code '11450-4'.");
                            return problems;
                        }
                        LogService.Debug("Problems section was located by code '11450-4'");
                    }
                    
                    // Entries without the problem observation template are skipped entirely; they
                    // do not appear as inactive records.
                    var entryList = problemsSection.SelectNodes("entry[act/entryRelationship/observation/templateId/@root='2.16.840.1.113883.10.20.22.4.4']");
                    // The section's narrative is passed along so that entries whose text exists
                    // only as a reference into the narrative can still be resolved.
                    var narrativeSection = problemsSection.Child("text");
                    foreach (XmlNode entry in entryList)
                    {
                        var problem = BuildFromEntry(entry, cdaDoc, narrativeSection);
                        if (!problem.IsActive)
                            LogService.Debug($"Problem is inactive: {problem.InactiveReason}\n{entry.OuterXml}");
                        problems.Add(problem);
                    }
                }
                catch (Exception ex)
                {
                    MessageService.ErrorMessage(ex, "Error reading source problems");
                }
                LogService.Debug("Finished parsing Problem records from source document.");
                return problems;
            }
        }
    
        /// <summary>
        /// Builds one record from an entry. The early returns below set only InactiveReason and
        /// ProblemText and skip every later field, including IsActive.
        /// </summary>
        public static SourceProblemRecord BuildFromEntry(XmlNode entry, CdaDocumentRecord cdaDocument, XmlNode narrative)
        {
            var ret = new SourceProblemRecord();
            var actRoot = entry.Child("act");
            var obsRoot = actRoot.Child("entryRelationship/observation");
            var valueRoot = obsRoot.Child("value");
            if (valueRoot == null)
            {
                ret.InactiveReason = "XML does not contain an 'act/entryRelationship/observation/value' element.";
                ret.ProblemText = "N/A";
                return ret;
            }

            //Coded as SNOMED: "no known problems" -> entry is a placeholder stating no problems are on the list, so there is nothing to import.
            //so far this is the only contra-indication we have figured out, so I'm hard-coding it to at least recognize this placeholder value.
            var sctidValue = new[] {valueRoot.Attr("translation/@code"), valueRoot.Attr("@code")}.Coalesce();
            // Coalesce tries the candidates in order, so a translation code wins over the value's
            // own code. A match here marks the entry as a placeholder rather than a problem.
            if (sctidValue != null && sctidValue.Equals("55607006")) //"No known problems"
            {
                ret.InactiveReason = "Entry is flagged with \"no problem records\" SNOMED code (55607006)";
                ret.ProblemText = "No Problems";
                return ret;
            }

            // This reference ID is used only when none of the direct text sources below yields a
            // value.
            var problemTextReference = new[]
            {
                obsRoot.Attr("text/reference/@value"), //XML in consolidated CDA - text/reference/@value
                obsRoot.Attr("code/translation/originalText/reference/@value"), //XML in HDS CDA - code/translation/originalText/reference/@value
                obsRoot.Attr("value/translation/originalText/reference/@value"), //XML in HDS CDA - value/translation/originalText/reference/@value
            }.Coalesce();
            
            var narr = new TextReference(narrative);
            // Display names are preferred, then originalText, and the narrative lookup comes last.
            var problemText = new[]
            {
                valueRoot.Attr("translation/@displayName"), //translation/@displayName
                valueRoot.Attr("@displayName"), //@displayName - where the population health value showed up in this case. 
                valueRoot.Child("originalText")?.InnerText, //originalText
                narr.Lookup(problemTextReference) // trying narrative instead.
            }.Coalesce();

            // Empty text makes the record inactive, with ProblemText set to "Not Found" instead of
            // empty.
            if (string.IsNullOrEmpty(problemText))
            {
                ret.InactiveReason = "Problem text cannot be located."; //For most Problems we don't want Problem Text to be empty. 
                ret.ProblemText = "Not Found";
            }
            else if (problemText.Trim().EqualsI("Problem") || problemText.Trim() == "|")
            {
                // "Problem" in any case, or a lone "|", is treated as a placeholder. ProblemText
                // keeps the raw value.
                ret.InactiveReason = $"Problem text ({problemText}) indicates a programmatic placeholder instead of an actual problem.";
            }

            //Handle the situation where the CDA has problem "<display1> | <display2>"
            //which is most likely an indication that one vendor's codes were written into another vendor's out-of-the-box
            //phony code system, and the individual vendors are trying to cross-interpret one another's data.
            //Take the first (preferred) and ideally last.
            if (!string.IsNullOrEmpty(problemText) && problemText.Contains('|'))
            {
                // Examples: "Diabetes | diabetes" gives two equal parts, so the result is
                // "Diabetes". "Asthma |" leaves one part, "Asthma". "A | B" has two different
                // parts and is left unchanged.
                var parts = problemText.Split('|')
                    .Select(x => x.Trim())
                    .Where(x => !string.IsNullOrEmpty(x))
                    .ToArray();
                if (parts.Length == 1)
                    problemText = parts[0];
                else if (parts.Length > 1 && parts[0].EqualsI(parts[1]))
                    problemText = parts[0];
            }
            
            //Various conversions and cleanup.
            var problemStartNode = actRoot.Child("effectiveTime");
            // Onset comes from the act's effectiveTime, while LastDate below comes from the
            // observation's effectiveTime.
            var problemStart = problemStartNode.Attr("low/@value");
            var problemEnd = problemStartNode.Attr("high/@value");
            // The act's status is the one later used for the active check; the observation's
            // status is only read here.
            var overallStatus = Utility.MixedCase(actRoot.Attr("statusCode/@code"));
            var individualStatus = Utility.MixedCase(obsRoot.Attr("statusCode/@code")); //Mostly the "no problem records" option can work with this value
            var individualStart = obsRoot.Attr("effectiveTime/low/@value");
            var individualEnd = obsRoot.Attr("effectiveTime/high/@value");
            // Strips the leading '#' of a narrative reference, for example "#p1" becomes "p1".
            var problemId = obsRoot.Attr("text/reference/@value").TrimStart('#');
            // Falls back to the literal "SNOMED CT" when neither value element gives a code system
            // name.
            var coding = new[]
            {
                valueRoot.Attr("translation/@codeSystemName"),
                valueRoot.Attr("@codeSystemName"),
                "SNOMED CT",
            }.Coalesce();

            //Format the dates 
            problemStart = XmlSvc.FormatEffectiveTime(problemStart);
            // Only the onset and the observation end date are converted by FormatEffectiveTime
            // before being stored.
            individualEnd = XmlSvc.FormatEffectiveTime(individualEnd);

            //put it all together
            ret.ProblemID = problemId;
            ret.ProblemText = problemText;
            ret.Symptom = problemText; //compatibility with prior models
            ret.Onset = problemStart;
            ret.StatusText = overallStatus.ProperCase();
            ret.LastDate = individualEnd;
            ret.SNOMEDConceptID = sctidValue;
            ret.CodeSystemName = coding;
            ret.Source = cdaDocument.ResponsibleParty;
            ret.CdaDocument = cdaDocument;

            // The status check runs only when no earlier reason was set, so placeholder and
            // missing-text reasons are kept.
            if (string.IsNullOrEmpty(ret.InactiveReason))
            {
                // "Active" and "suspended" in any case stay active. Any other act status,
                // including an empty one, sets the reason.
                if (!overallStatus.EqualsI("Active") && !overallStatus.EqualsI("suspended")) //use the overall/root status
                {
                    ret.InactiveReason = $"Problem statusCode is '{overallStatus}'";
                }
            }

            // IsActive is derived only from whether a reason was recorded.
            ret.IsActive = string.IsNullOrEmpty(ret.InactiveReason);
            return ret;
        }
    }
}
