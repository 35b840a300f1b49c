/*
 * Turns the allergy section of one clinical summary document into a list of source
 * adverse-reaction view models. BuildAll finds the section and lets AdverseReactions parse its
 * entries and observations. It then maps each observation to a view model stamped with the
 * document's responsible party and image IEN. Observations with the same causative agent text
 * collapse into the first such model through CombineRelated, so the list holds one item per agent
 * text. A parsing error is reported to the user, and the items built before it are still returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using sydeLor.Model.Document;
using sydeLor.ViewModel.Allergies;
using CDACommon.Extensions;
using MSC.VC.Common.Extensions;
using MSC.VC.Common.Service.Logging;
using CDACommon.Service.Message;
using CDACommon.VueCentric;

namespace sydeLor.Service.Allergies
{
    public static class CdaAllergyFactory
    {
        public static IEnumerable<SourceAdverseReactionViewModel> BuildAll(CdaDocumentRecord cdaDoc)
        {
            using (CDACommon.Debug.PerformanceTrack.Track("DEFAULT"))
            {
                var sources = new List<SourceAdverseReactionViewModel>();
                var xDoc = cdaDoc.xDoc;
                try
                {
                    LogService.Debug("Parsing Adverse Reactions records from document ImageIen '" + cdaDoc.ImageIen + "', IEN'" + cdaDoc.IEN + "'");
                    // The responsible party is preferred and the assigned author is the fallback;
                    // the chosen value becomes Source on every item from this document.
                    var source = StringExtensions.Coalesce(XmlSvc.GetResponsibleParty(xDoc), XmlSvc.GetAssignedAuthorResponsibleParty(xDoc));
                    // The section is found by template OID first and by section code second; if
                    // neither matches, the empty list is returned and no error message is shown.
                    var advReactionSelection = XmlSvc.GetSectionByTemplateId(xDoc, "2.16.840.1.113883.10.20.22.2.6.1");
                    if (advReactionSelection == null)
                    {
                        LogService.Debug("Document does not contain an Adverse Reactions section identified by OID '2.16.840.1.113883.10.20.22.2.6.1'. Checking for section by code...");
                        advReactionSelection = XmlSvc.GetSectionByCode(xDoc, "48765-2");
                        if (advReactionSelection == null)
                        {
                            LogService.Debug("Document does not contain an Adverse Reactions section identified by code '48765-2'.");
                            return sources;
                        }

                        LogService.Debug("Adverse Reactions section was located by code '48765-2'");
                    }

                    // Read once so that entries with no effective time of their own can borrow the
                    // document's time.
                    var documentEffTime = XmlSvc.GetRawDocumentEffectiveTime(xDoc);

                    var adverseReactionResults = new AdverseReactions();
                    adverseReactionResults.GetAdverseReactionsInfo(advReactionSelection);

                    foreach (var entry in adverseReactionResults.Entries)
                    {
                        // effTime is declared per entry, so all observations of one entry share
                        // the same time.
                        var effTime = entry.EffectiveTime;
                        foreach (var observation in entry.Observations)
                        {
                            // Inactive observations are still listed; this only logs the reason
                            // and the raw XML.
                            if (!observation.IsActive) LogService.Debug("Adverse Reaction is inactive: " + observation.InactiveReason + "\n" + observation.SourceNode.OuterXml);
                            // A negated observation has no causative agent, so its inactive reason
                            // becomes the agent text. Two negated observations therefore share
                            // that text and are merged into one item below.
                            if (string.IsNullOrEmpty(observation.CausativeAgent)) observation.CausativeAgent = observation.InactiveReason ?? "Error Reading Record: Please view source document";
                            // Status falls back to the enclosing act's status code when the
                            // observation carries none.
                            if (string.IsNullOrEmpty(observation.Status)) observation.Status = entry.Status;
                            var type = "Substance";
                            // Only an observation whose code system equals this OID is labeled
                            // Drug; every other one, including one with a blank code system, stays
                            // Substance.
                            if (observation.CodeSystem == "2.16.840.1.113883.6.88") type = "Drug";
                            if (string.IsNullOrEmpty(effTime)) effTime = documentEffTime;
                            effTime = XmlSvc.FormatEffectiveTime(effTime);
                            var adverse = new SourceAdverseReactionViewModel
                            {
                                CausativeAgent = observation.CausativeAgent,
                                SymptomSnomedCode = observation.DrugCodeSystem,
                                TypeOfAllergy = observation.DisplayName,
                                DrugTitle = type,
                                Reaction = observation.Reaction,
                                Severity = observation.Severity,
                                Source = source,
                                EffectiveTime = effTime,
                                Status = StringExtensions.ProperCase(observation.Status),
                                LastDate = effTime,
                                CdaImageIen = cdaDoc.ImageIen,
                                Code = observation.Code,
                                CodeSystem = observation.CodeSystem,
                                CodeSystemName = observation.CodeSystemName,
                                DrugCode = observation.DrugCode,
                                DrugCodeSystemName = observation.DrugCodeSystemName,
                                IsActive = observation.IsActive,
                                InactiveReason = observation.InactiveReason
                            };
                            // Matching uses exact, case-sensitive agent text. 'Penicillin' and
                            // 'penicillin' stay as two items, while a second 'Penicillin' is
                            // merged into the first and not added.
                            var tempMed = sources.FirstOrDefault(x => x.CausativeAgent == observation.CausativeAgent);
                            if (tempMed != null)
                            {
                                tempMed.CombineRelated(adverse);
                            }
                            else
                            {
                                sources.Add(adverse);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception stops parsing of the remaining observations, but the items
                    // already collected are still returned below.
                    MessageService.ErrorMessage(ex, "Error reading source Adverse Reactions");
                }

                LogService.Debug("Finished parsing Adverse Reaction records from source document.");
                return sources;
            }
        }
    }
}
