/*
 * Builds reviewable medication records from the medication section of an imported clinical
 * document. BuildAll finds the section by templateId, falling back to a LOINC code, and selects
 * the substanceAdministration entries. It also parses the section's narrative table or paragraphs
 * into one NarrativeFields per row. The rows are paired with entries by position only when the
 * counts match. BuildOne then reads each entry, using the paired row and text references into the
 * narrative as fallbacks for name, directions, dose and status, and marks the record active only
 * when no InactiveReason was set.
 */
using sydeLor.Model;
using sydeLor.Model.Document;
using sydeLor.Util;
using sydeLor.ViewModel.Medications;
using CDACommon.Document;
using CDACommon.Extensions;
using MSC.VC.Common.Extensions;
using MSC.VC.Common.Service.Logging;
using CDACommon.Service.Message;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CDACommon.Debug;
using StringExtensions = MSC.VC.Common.Extensions.StringExtensions;

namespace sydeLor.Service.Medications
{
    /// <summary>
    /// One narrative table row or paragraph; properties default to empty strings so an unpaired
    /// entry gets blank fallbacks rather than nulls.
    /// </summary>
    public class NarrativeFields
    {
        public string DoseQuantity { get; set; } = "";
        public string MedicationName { get; set; } = "";
        public string SIG { get; set; } = "";
        public string Status { get; set; } = "";
    }
    
    public static class CdaMedicationFactory
    {
        /// <summary>
        /// Last fallback for the name, also tested later to decide whether an entry lacks basic
        /// data.
        /// </summary>
        public const string UNKNOWN_DRUG = "Unknown Drug";

        public static List<SourceMedicationViewModel> BuildAll(CdaDocumentRecord cdaDoc)
        {
            var doc = cdaDoc.xDoc;
            var meds = new List<SourceMedicationViewModel>();
            // Any exception is reported through MessageService, and the records built before it
            // are still returned.
            try
            {
                LogService.Debug($"Parsing Medication records from document ImageIen '{cdaDoc.ImageIen}', IEN'{cdaDoc.IEN}'");

                // Try to locate medications section via templateId.
                var medicationsSection = XmlSvc.GetSectionByTemplateId(doc, "2.16.840.1.113883.10.20.22.2.1.1");
                if (medicationsSection == null)
                {
                    LogService.Debug("Document does not contain a Medications section identified by section OID '2.16.840.1.113883.10.20.22.2.1.1'");

                    // previous versions - identify the section by LOINC code if templateId not found
                    medicationsSection = XmlSvc.GetSectionByCode(doc, "10160-0");
                    if (medicationsSection == null)
                    {
                        LogService.Debug($"Document does not contain a Medications section identified by code '10160-0'.");
                        // No section by either lookup returns an empty list.
                        return meds;
                    }
                    else
                        LogService.Debug($"Medications section was located by code '10160-0'");
                }

                var medSectionNarrative = medicationsSection.Child("text");
                // Manage the variations of entry linkage
                var entries = medicationsSection.SelectNodes("entry[substanceAdministration/templateId/@root='2.16.840.1.113883.10.20.22.4.16']");
                // narrative values are only used when they line up one-to-one with the entries
                var medNarratives = GetFallbackValues(medSectionNarrative);
                // For example, 3 entries and 3 table rows pair row i with entry i; 3 entries and 2
                // rows give every entry an empty NarrativeFields.
                var narrativeValuesValid = medNarratives.Count == entries.Count;

                // foreach med in sub admin from doc
                for (var i = 0; i < entries.Count; i++)
                {
                    var entry = entries[i];
                    NarrativeFields narrative = narrativeValuesValid ? medNarratives[i] : new NarrativeFields();
                    var med = BuildOne(entry, medSectionNarrative, narrative);

                    // Inactive records are still added to the result; only a debug log notes them.
                    if (!med.IsActive) LogService.Debug($"Medication is inactive: {med.InactiveReason}\n{entry.OuterXml}");
                    // The document's responsible party is recorded as the source of each
                    // medication.
                    med.Source = cdaDoc.ResponsibleParty;
                    meds.Add(med);
                }
            }
            catch (Exception ex)
            {
                MessageService.ErrorMessage(ex, "Error reading source medications");
            }

            LogService.Debug("Finished parsing Medication records from source document.");
            return meds;
        }

        public static SourceMedicationViewModel BuildOne(XmlNode entry, XmlNode narrativeNode, NarrativeFields narrative)
        {
            var med = new SourceMedicationViewModel();
            var subAdmin = entry.Child("substanceAdministration");

            // default status from CDA; may be overridden below
            var statusValue = StringExtensions.Coalesce(subAdmin.FirstAttr("statusCode/@code", "entryRelationship/supply/statusCode@code"), narrative.Status);

            // This indicates that the Med is (to be clear) NOT "Medication" - meaning the entry
            // documents something else, a substance concept, or list that we don't track
            if (subAdmin.Attr("negationInd").EqualsI("true"))
            {
                // Negated entries return here, before dates, codes, sig or status are read, so
                // only InactiveReason and the placeholder name are set.
                med.InactiveReason = "Medication is flagged as a non-entry in the source (substanceAdministration/@negationInd = 'true')";
                med.Medication = "DISABLED ENTRY";
                return med;
            }
            // This just identifies the medication in a datasheet kind of way. It is NOT a prescription action.
            var medDatasheet = subAdmin.Child("consumable/manufacturedProduct/manufacturedMaterial/code");
            var text = subAdmin.Child("text");

            // Route, dose unit and form are copied straight from attributes with no narrative
            // fallback.
            med.Route = subAdmin.Attr("routeCode/@displayName");
            med.DoseUnit = subAdmin.Attr("doseQuantity/@unit");
            med.ProductForm = subAdmin.Attr("administrationUnitCode/@displayName");
            med.Code = medDatasheet.Attr("code");
            med.CodeSystemOID = medDatasheet.Attr("codeSystem");
            med.CodeSystemName = medDatasheet.Attr("codeSystemName");

            // narrative lookup for text references
            var narrativeRef = new TextReference(narrativeNode);

            #region Medication Dates
            // Prefer known IVL_TS with low and high values, but also allow effectiveTime with
            // a single value attribtue (no low/high).

            var timePeriod = subAdmin.Children("effectiveTime")
                .FirstOrDefault(e => e.Attr("xsi:type").EqualsI("IVL_TS"));

            if (timePeriod != null)
            {
                // Start prefers low and stop prefers high, with the single value attribute filling
                // either gap. An interval with only a value attribute sets start and stop to the
                // same date.
                var low = USRealmDateTime.ToDateTime(timePeriod.Attr("low/@value"));
                var high = USRealmDateTime.ToDateTime(timePeriod.Attr("high/@value"));
                var single = USRealmDateTime.ToDateTime(timePeriod.Attr("@value"));
                med.StartDate = low ?? single;
                med.StopDate = high ?? single;
            }

            // Check for pharmacy supply events & compare certain conditions
            var dispenseEvent = subAdmin.SelectSingleNode("entryRelationship/supply[templateId[@root='2.16.840.1.113883.10.20.22.4.18']]");
            // Only supply elements with this template id count. A match overrides the earlier
            // status with Active, though a status observation below can override it again.
            if(dispenseEvent != null)
            {
                // a dispense event marks the medication as active
                statusValue = "Active";

                var lastFill = dispenseEvent.Attr("effectiveTime/@value");
                med.LastFillDate = USRealmDateTime.ToDateTime(lastFill);
            }
            #endregion

            #region Status and Status Check
            // Check "Status of Medication" observation
            var statusObs = subAdmin.SelectSingleNode(".//observation[templateId/@root='2.16.840.1.113883.10.20.1.47']");
            if (statusObs != null)
            {
                // The code is read from value, then code, then statusCode.
                var statusCode = statusObs.FirstAttr("value/@code", "code/@code", "statusCode/@code");
                // Fallback label for unmapped codes: the value's displayName, then the value's
                // text, then the statusCode text, then the status gathered so far. For example, a
                // dispense event plus code 73425007 still ends as Inactive.
                var statusVal = StringExtensions.Coalesce(statusObs.Attr("value/@displayName"), statusObs.Child("value")?.InnerText, statusObs.Child("statusCode")?.InnerText, statusValue);

                // The expected structure looks like the following:
                //      <entryRelationship typeCode="RSON">
                //        <observation moodCode="EVN" classCode="OBS">
                //          <templateId root="2.16.840.1.113883.10.20.1.47"/>
                //          <code code="446712008" displayName="Medication activity status" codeSystem="2.16.840.1.113883.6.96"/>
                //          <statusCode code="completed"/>
                //          <effectiveTime value="20160608102002-0500"/>
                //          <value xsi:type="CD" code="73425007" displayName="Inactive" codeSystem="2.16.840.1.113883.6.96"/>
                //        </observation>
                //      </entryRelationship>
                // But at least one source had the displayName in the statusCode:
                //        <observation moodCode="EVN" classCode="OBS">
                //          <templateId root="2.16.840.1.113883.10.20.1.47" />
                //          <code code="446712008" codeSystem="2.16.840.1.113883.6.96" displayName="Medication activity status" />
                //          <statusCode code="completed" displayName="Inactive" />
                //          <effectiveTime value="20170222162416-0500" />
                //          <value xsi:type="CD" code="448625005" codeSystem="2.16.840.1.113883.6.96" displayName="On hold" />
                //        </observation>
                //      </entryRelationship>
                // We should honor the code over the (possibly misleading) displayName:
                statusValue = statusCode switch
                {
                    "55561003" => "Active",
                    "73425007" => "Inactive",
                    "392521001" => "Prior History",
                    "421139008" => "On Hold",
                    _ => statusVal
                };
            }



            // Status is treated as unknowable only when there is no dispense event, status
            // observation or narrative status and the value is not Active, Inactive or Pending.
            // This branch sets no InactiveReason, so such entries stay active unless the data
            // check below disables them. A Completed status without a usable stop date matches
            // none of the three branches and also stays active.
            if (dispenseEvent == null && statusObs == null && string.IsNullOrEmpty(narrative.Status) && !statusValue.In("Active", "Inactive", "Pending"))
            {
                LogService.Debug($"Medication entry has no status observation node, dispense event, or active/inactive status code. The real status of the medication cannot be determined:\n{entry.OuterXml}");
                statusValue = "Refer to Source Document";
            }
            // If entry is a completed prescription, gray it out.
            else if (statusValue.EqualsI("Completed") && med.StopDate != null && med.StopDate != DateTime.MinValue)
                med.InactiveReason = $"Status is Completed and medication stop date is populated.";
            // check for explicitly inactive status
            else if (statusValue.In("Inactive", "", null))
                med.InactiveReason = $"Status is '{statusValue}'";
            #endregion

            #region Medication
            // The entry's own text reference is the default sig reference; origText is the
            // reference used to look the name up in the narrative.
            var sigRef = text.Attr("reference/@value");
            var origText = medDatasheet.Attr("originalText/reference/@value");
            // prefer the name given by the translation in code system 2.16.840.1.113883.6.88
            var searchNameSystem = "2.16.840.1.113883.6.88";
            // Only a translation in that code system counts; its displayName is preferred over its
            // inner text.
            var compositeTrans = medDatasheet.SelectSingleNode($"translation[@codeSystem='{searchNameSystem}']");
            var properName = StringExtensions.Coalesce(compositeTrans?.Attr("displayName"), compositeTrans?.InnerText);

            // Name order: translation name, code displayName, narrative text at the originalText
            // reference, narrative row name, then UNKNOWN_DRUG.
            med.Medication = StringExtensions.Coalesce(
                properName,
                medDatasheet.Attr("@displayName"),
                narrativeRef.Lookup(origText),
                narrative.MedicationName,
                UNKNOWN_DRUG);

            // When a nested substanceAdministration with this template id has a text reference,
            // that reference replaces the entry's sig reference.
            var activeSupplyEvent = subAdmin.SelectSingleNode($"./substanceAdministration[templateId/@root='2.16.840.1.113883.10.20.22.4.147']");
            sigRef = StringExtensions.Coalesce(activeSupplyEvent.Attr("text/reference/@value"), sigRef);

            // Sig order: the entry's own text content, then the referenced narrative text, then
            // the narrative row, with whitespace collapsed.
            med.Sig = NormalizeWhitespace(StringExtensions.Coalesce(text?.InnerText, narrativeRef.Lookup(sigRef), narrative.SIG));

            // an unknown or null-flavored drug without sig or code cannot be used
            if
            (
                (med.Medication.EqualsI(UNKNOWN_DRUG) ||
                !string.IsNullOrEmpty(medDatasheet.Attr("@nullFlavor"))) &&
                string.IsNullOrEmpty(med.Sig) &&
                string.IsNullOrEmpty(med.Code))
            {
                // A code or a sig alone keeps an unknown or null-flavored drug active.
                med.InactiveReason = "This medication entry does not contain data for required basic fields: Medication, Sig, Code ";
            }

            // Backup dose quantity
            med.DoseQuantity = StringExtensions.Coalesce(subAdmin.Attr("doseQuantity/@value"), narrative.DoseQuantity);
            // The name is normalized once and written to both MedicationName and Medication.
            med.MedicationName = NormalizeWhitespace(med.Medication);
            med.Medication = med.MedicationName;
            med.Status = statusValue.ProperCase();
            // Every disabling branch above writes InactiveReason, so this single test sets
            // IsActive; Status is proper-cased from statusValue.
            med.IsActive = string.IsNullOrEmpty(med.InactiveReason);

            #endregion
            return med;
        }

        private static readonly char[] MedNameSeparators = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', ',' };

        /// <summary>
        /// Returns one NarrativeFields per data row of the narrative table, or per paragraph when
        /// there is no table. Any failure is logged and whatever was gathered is returned, which
        /// BuildAll then discards unless the count still matches the entries.
        /// </summary>
        private static List<NarrativeFields> GetFallbackValues(XmlNode narrativeNode)
        {
            List<NarrativeFields> values = new List<NarrativeFields>();
            try
            {
                var narrativeTable = narrativeNode.Child("table");
                if (narrativeTable != null)
                {
                    // Rows are collected from anywhere beneath the table, including any thead and
                    // tbody.
                    var rows = narrativeTable.SelectNodes(".//tr").Cast<XmlNode>().ToList();
                    var tableColumns = new Dictionary<string, int>();
                    // Exactly one row may contain th cells; tables with none or with several
                    // header rows produce no values.
                    var inline = rows.Count(tr => tr.ChildNodes.Cast<XmlNode>().Any(child => child.Name.EqualsI("th"))) != 1;
                    if (inline)
                    {
                        LogService.Debug("Medications section has inlined table headers. Skipping NarrativeFields parsing.");
                        return values;
                    }

                    // use first row as header
                    var header = rows.FirstOrDefault();
                    // The header must also be the first row; otherwise nothing is returned.
                    if (header == null || header.Children("th").Count == 0)
                    {
                        LogService.Debug("Could not build narrative model: could not locate table headers.");
                        return values;
                    }
                    rows.RemoveAt(0);

                    // cache the table column locations
                    var headerTds = header.Children("th");
                    for (var i = 0; i < headerTds.Count; i++)
                    {
                        var th = headerTds[i];
                        // Header text is reduced to alphabet characters, trimmed and upper-cased
                        // before lookup. Dictionary.Add throws on two headers with the same
                        // reduced text, which the outer catch turns into an empty result.
                        var chars = th.InnerText?.Whitelist(StringExtensions.CharsAlphabet).Trim().ToUpper();
                        if (!string.IsNullOrEmpty(chars))
                            tableColumns.Add(chars, i);
                    }

                    // medication, name, prescription
                    var medicationCol = tableColumns.FirstValue(0, "MEDICATION", "NAME", "PRESCRIPTION", "RX NAME", "MEDICATION NAME AND STRENGTH");
                    // directions, sig, instructions
                    var sigCol = tableColumns.FirstValue(1, "DIRECTIONS", "SIG", "INSTRUCTIONS", "COMMENTS");

                    // Every data row adds a record even when its cells are empty, keeping row
                    // positions aligned with entry positions.
                    foreach (var tr in rows)
                    {
                        var fields = new NarrativeFields();
                        var tds = tr.Children("td");
                        // medication always first column
                        XmlNode mn = null;
                        // Falls back to the first cell when no medication column was identified.
                        if (medicationCol != -1)
                            mn = medicationCol < tds.Count ? tds[medicationCol] : null;
                        else if (tds.Count > 0)
                            mn = tds[0];
                        // prefer the content element, fall back to the cell text
                        if (mn != null)
                        {
                            fields.MedicationName = StringExtensions.Coalesce(mn.Child("content")?.InnerText, mn.InnerText).Trim();
                        }

                        // An element whose ID contains Sig, else Ins, takes precedence over the
                        // column; XPath contains is case-sensitive.
                        var sig = tr.SelectSingleNode(".//*[contains(@ID,'Sig')]") ?? tr.SelectSingleNode(".//*[contains(@ID,'Ins')]");
                        if (sig != null)
                        {
                            fields.SIG = sig.InnerText?.Trim();
                        }
                        else
                        {
                            XmlNode sn = null;
                            // sig always second column
                            if (sigCol != -1)
                                sn = sigCol < tds.Count ? tds[sigCol] : null;
                            else if (tds.Count > 1)
                                sn = tds[1];
                            // prefer the content element, fall back to the cell text
                            if (sn != null && string.IsNullOrEmpty(fields.SIG))
                            {
                                fields.SIG = StringExtensions.Coalesce(sn.Child("content")?.InnerText, sn.InnerText).Trim();
                            }
                        }

                        values.Add(fields);
                    }
                }
                else
                {
                    // Paragraph layout: each paragraph becomes one record, built from its content
                    // elements that carry an ID.
                    var paragraphs = narrativeNode.Children("paragraph");
                    for (var i = 0; i < paragraphs.Count; i++)
                    {
                        var node = paragraphs[i];
                        var fields = new NarrativeFields();

                        var contents = node.SelectNodes(".//content[@ID]").Cast<XmlNode>();
                        foreach (var c in contents)
                        {
                            var id = c.Attr("ID");
                            // Checks run in the order sig, quantity, status, and the first
                            // remaining content element becomes the name. For example, IDs med1
                            // and med1sig give the name from med1 and the sig from med1sig.
                            if (id.ContainsI("sig"))
                                fields.SIG = c.InnerText;
                            else if (id.ContainsI("quantity"))
                                fields.DoseQuantity = c.InnerText;
                            else if (id.ContainsI("status"))
                                fields.Status = c.InnerText;
                            else if (string.IsNullOrEmpty(fields.MedicationName))
                                fields.MedicationName = c.InnerText;
                        }
                        values.Add(fields);
                    }
                }
            }
            catch (Exception ex)
            {
                LogService.Debug($"Error generating medication narrative values: {ex.Unroll()}");
            }
            return values;
        }

        /// <summary>
        /// Identifies sequentially repeating whitespace in a string & replaces it with a single
        /// whitespace character, returning the modified version. This process is useful for reading
        /// HTML-like values that have been escaped and have extra padding in the XML tag for line and
        /// column editing in templating systems.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private static string NormalizeWhitespace(string input)
        {
            // For example, "  Aspirin\n\t 81 mg " becomes "Aspirin 81 mg": line breaks and tabs
            // turn into spaces, double spaces collapse repeatedly, then the ends are trimmed. Null
            // gives an empty string.
            if (input == null)
                return string.Empty;

            // always start by replacing the whitespace escape chars
            input = input.Replace('\n', ' ')
                .Replace('\r', ' ')
                .Replace('\t', ' ');

            // remove anything that is more than one whitespace char - 
            // this allows CDAs to be escaped for transport, while providing
            // better readability to the user
            while (input.Contains("  "))
                input = input.Replace("  ", " ");

            return input.Trim();
        }
    }
}
