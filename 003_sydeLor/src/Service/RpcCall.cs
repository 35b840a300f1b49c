/*
 * Builds allergy and adverse reaction records for the current patient from two RPC calls, and
 * looks up SNOMED concept data through a third. GetRpmsAdverseData calls the list RPC once, then
 * calls the detail RPC once per list row. It parses the labelled detail lines into fields and
 * returns the records sorted by causative agent. GetList turns each comma-text RPC result into a
 * string list for that parsing. SNOMEDByConceptID runs on its own against a session passed in by
 * the caller, rather than the session from VCInit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using sydeLor.Model;
using sydeLor.Util;
using sydeLor.VueCentric;
using sydeLor.ViewModel.Allergies;
using CIA_CSS;
using MSC.VC.Common;

namespace sydeLor.Service
{
    /// <summary>
    /// Holds no instance state: each call gets the session and patient from VCInit (or from its
    /// session argument) and builds its result from scratch.
    /// </summary>
    public class RpcCall
    {
        /// <summary>
        /// Static and readonly, so it is created once when the class is first used and shared by
        /// every instance.
        /// </summary>
        private static readonly ILogger _logger = sydeLor.VueCentric.Logging.Logger.Get();


        /// <summary>
        /// Gets the adverse reaction data from the RPMS instance
        /// </summary>
        /// <returns></returns>
        public List<RPMSAdverseViewModel> GetRpmsAdverseData()
        {
            // Stays empty when the list RPC returns no rows. If an exception is thrown part way
            // through, it holds only the records added before the failure.
            var observations = new List<RPMSAdverseViewModel>();
            try //Added try catch to detect exception from call to the RPC
            {

                // Each returned row is a caret-delimited entry. The shown parsing uses field 0 as
                // the id passed to the detail RPC, field 3 as a semicolon-separated symptom list,
                // and field 6 as an inactivation marker.
                var rpcDataAdverse = VCInit.VCSession().CallRPCList("BEHOARCV LIST", VCInit.VCPatient().Handle);

                // The loop below handles one list row at a time and makes one detail RPC call per
                // row.
                var nextAdverseData = GetList(rpcDataAdverse);
                if (nextAdverseData.Count > 0)
                {
                    for (var i = 0; i < nextAdverseData.Count; i++)
                    {
                        // All per-record accumulators are declared inside the loop, so nothing
                        // carries over from one list row to the next.
                        var causativeAgent = "";
                        var eventAgent = "";
                        var signsSymptoms = "";
                        var drugClasses = "";
                        var ingredients = "";
                        var originated = "";
                        var originationDate = "";
                        var verified = "";
                        var VerifiedBy = "";
                        var ObHistorical = "";
                        var source = "";
                        var inactivationDate = "";
                        var inactivationReason = "";
                        var inactivatedBy = "";
                        var comments = "";
                        var lastmodified = "";

                        var rowDetails = "";
                        // Every record built here gets this same action code; nothing below
                        // changes it.
                        var action = RpmsActions.ReviewedNoAction;

                        // The status stays Active unless the list row has a non-empty field 6,
                        // which the check below looks for.
                        var status = Keys.RecordStatus.Active;

                        var inactivationDates = new List<string>();
                        var inactivationReasons = new List<string>();
                        var inactivatedBies = new List<string>();
                        var reactivationDates = new List<string>();
                        var reactivatedBies = new List<string>();
                        var reconciledDates = new List<string>();

                        // These collect values from labelled lines and from the unlabelled
                        // continuation lines that follow them.
                        var signsSymptomsList = new List<string>();
                        var ingredientsList = new List<string>();
                        var commentsList = new List<string>();

                        var fullEntry = nextAdverseData[i];
                        var box = fullEntry.Split('^');
                        // Rows with three or fewer fields keep an empty symptom string and Active
                        // status.
                        if (box.Length > 3)
                        {
                            var symptoms = box[3].Split(';');  //so here is the sympomatoligy index....
                            // Each symptom is trimmed and followed by ", ". For example, "HIVES;
                            // RASH" becomes "HIVES, RASH, ".
                            signsSymptoms = symptoms.Aggregate("", (current, symptom) => current + (symptom.Trim() + ", "));

                            // Removes the trailing ", " added by the last symptom. An empty field
                            // 3 gives ", " and ends up as an empty string.
                            signsSymptoms = signsSymptoms.Substring(0, signsSymptoms.Length - 2);
                            // A row needs at least seven fields with a non-empty field 6 to be
                            // treated as Inactive. A missing or empty field 6 means Active.
                            status = box.Length <= 6 || string.IsNullOrEmpty(box[6]) ? Keys.RecordStatus.Active : Keys.RecordStatus.Inactive;

                        }

                        //// Selectively go through the Adverse data finding the variants to be parsed....
                        
                        var ienPass = box[0]; //Passing the ienS to the RPC to assemble the raw data...

                        

                        string extendedDataRPC = "BEHOARCV DETAIL";
                        
                        // Field 0 of the list row is passed along with the patient handle, so the
                        // detail lines returned belong to this one record.
                        var extendedData = ienPass == null ? "" : VCInit.VCSession().CallRPCList(extendedDataRPC, VCInit.VCPatient().Handle, ienPass);

                        var assembledAdverseData = GetList(extendedData);
                        // Remembers the label of the most recent labelled line, so following
                        // unlabelled lines can be attributed to it. It resets to empty for each
                        // record.
                        var nextKeyWord = "";

                        foreach (var item in assembledAdverseData)
                        {
                            // Empty detail lines are skipped and leave nextKeyWord unchanged.
                            if (item.Length > 0)
                            {

                                var findKeyWord = ""; //Find the first occurance of one of the following key words...
                                // Labels are matched anywhere in the line, and the first one in
                                // this chain wins. A line holding two labels is handled by the
                                // earlier one, and a line holding none falls to the default branch
                                // below.
                                if (item.Contains("Causative agent:"))
                                {
                                    findKeyWord = "Causative agent:";
                                }
                                else if (item.Contains("Event:"))
                                {
                                    findKeyWord = "Event:";
                                }
                                else if (item.Contains("Signs/symptoms:"))
                                {
                                    findKeyWord = "Signs/symptoms:";
                                }
                                else if (item.Contains("Drug Classes:"))
                                {
                                    findKeyWord = "Drug Classes:";
                                }
                                else if (item.Contains("Ingredients:"))
                                {
                                    findKeyWord = "Ingredients:";
                                }
                                else if (item.Contains("Originated:"))
                                {
                                    findKeyWord = "Originated:";
                                }
                                else if (item.Contains("Origination Date:"))
                                {
                                    findKeyWord = "Origination Date:";
                                }

                                else if (item.Contains("Verified:"))
                                {
                                    findKeyWord = "Verified:";    
                                }

                                else if (item.Contains("Verified by:"))
                                {
                                    findKeyWord = "Verified by:";
                                }

                                else if (item.Contains("Observed/Historical:"))
                                {
                                    findKeyWord = "Observed/Historical:";
                                }

                                else if (item.Contains("Source:"))
                                {
                                    findKeyWord = "Source:";
                                }
                                else if (item.Contains("Inactivation Date:"))
                                {
                                    findKeyWord = "Inactivation Date:";
                                }
                                else if (item.Contains("Inactivation Reason:"))
                                {

                                    findKeyWord = "Inactivation Reason:";

                                }
                                else if (item.Contains("Inactivated By:"))
                                {
                                    findKeyWord = "Inactivated By:";
                                }
                                else if (item.Contains("Reactivation Date:"))
                                {
                                    findKeyWord = "Reactivation Date:";
                                }

                                else if (item.Contains("Reactivated By:"))
                                {
                                    findKeyWord = "Reactivated By:";
                                }
                                else if (item.Contains("Comments:"))
                                {
                                    findKeyWord = "Comments:";
                                }

                                else if (item.Contains("Last Modified:"))
                                {
                                    findKeyWord = "Last Modified:";
                                }

                                else if (item.Contains("Reconciled:"))
                                {
                                    findKeyWord = "Reconciled:";
                                }

                                // Inside this switch, continue moves straight on to the next
                                // detail line. Only the default branch can reach the break at the
                                // bottom.
                                switch (findKeyWord)
                                {
                                    case "Causative agent:":
                                        causativeAgent = item.Replace("Causative agent:", "").Trim();
                                        nextKeyWord = findKeyWord;
                                        continue;
                                    case "Event:":
                                        eventAgent = item.Replace("Event:", "").Trim();
                                        nextKeyWord = findKeyWord;
                                        continue;
                                    case "Signs/symptoms:":
                                        // Symptoms from the detail lines go into a separate list,
                                        // while the display string comes from field 3 of the list
                                        // row.
                                        signsSymptomsList.Add(item.Replace("Signs/symptoms:", "").Trim());
                                        nextKeyWord = findKeyWord;
                                        continue;
                                    case "Drug Classes:":
                                        drugClasses = item.Replace("Drug Classes:", "").Trim();
                                        nextKeyWord = findKeyWord;
                                        continue;
                                    case "Ingredients:":
                                        // The single-value field keeps the text of the last
                                        // Ingredients line. The list gets one entry per labelled
                                        // line and one for each continuation line.
                                        ingredients = item.Replace("Ingredients:", "").Trim();

                                        ingredientsList.Add(item.Replace("Ingredients:", "").Trim());
                                        nextKeyWord = findKeyWord;
                                        continue;
                                    case "Origination Date:":
                                        originationDate = item.Replace("Origination Date:", "").Trim();
                                        nextKeyWord = findKeyWord;
                                        continue;
                                    case "Originated:":
                                        originated = item.Replace("Originated:", "").Trim();
                                        nextKeyWord = findKeyWord;
                                        continue;

                                    case "Verified:":
                                        verified = item.Replace("Verified:", "").Trim();

                                        nextKeyWord = findKeyWord;
                                        continue;

                                    case "Verified by:":
                                        VerifiedBy = item.Replace("Verified by:", "").Trim();

                                        nextKeyWord = findKeyWord;
                                        continue;


                                    case "Observed/Historical:":
                                        ObHistorical = item.Replace("Observed/Historical:", "").Trim();

                                        nextKeyWord = findKeyWord;
                                        continue;

                                    case "Source:":
                                        // A Source line is attributed by the label seen just
                                        // before it. It does not update nextKeyWord, so later
                                        // unlabelled lines still belong to that earlier label.
                                        switch (nextKeyWord)
                                        {
                                            case "Observed/Historical:":
                                                source = item.Replace("Source:", "").Trim();
                                                break;

                                            case "Reconciled:":
                                                reconciledDates.Add(item.Replace("Source:", "").Trim());
                                                break;
                                        }

                                        continue;

                                    case "Inactivation Date:":
                                        // Inactivation lines are kept as lists because a record
                                        // may show more than one inactivation. Only the first
                                        // entry of each list is used below.
                                        inactivationDates.Add(item.Replace("Inactivation Date:", "").Trim());

                                        nextKeyWord = findKeyWord;
                                        continue;

                                    case "Inactivation Reason:":
                                        inactivationReasons.Add(item.Replace("Inactivation Reason:", "").Trim());
                                        nextKeyWord = findKeyWord;
                                        continue;

                                    case "Inactivated By:":
                                        inactivatedBies.Add(item.Replace("Inactivated By:", "").Trim());
                                        nextKeyWord = findKeyWord;
                                        continue;

                                    case "Reactivation Date:":
                                        reactivationDates.Add(item.Replace("Reactivation Date:", "").Trim());
                                        nextKeyWord = findKeyWord;
                                        continue;

                                    case "Reactivated By:":
                                        reactivatedBies.Add(item.Replace("Reactivated By:", "").Trim());
                                        nextKeyWord = findKeyWord;
                                        continue;

                                    case "Comments:":
                                        // An empty Comments line still adds an empty entry. That
                                        // keeps the last list entry aligned with this Comments
                                        // block, so continuation lines can append to it.
                                        var tempComment = item.Replace("Comments:", "").Trim();
                                        if (!string.IsNullOrEmpty(tempComment))
                                        {
                                            comments = tempComment;
                                            commentsList.Add(tempComment);
                                        }
                                        else
                                            commentsList.Add("");
                                        nextKeyWord = findKeyWord;
                                        continue;

                                    case "Last Modified:":
                                        lastmodified = item.Replace("Last Modified:", "").Trim();
                                        nextKeyWord = findKeyWord;
                                        continue;
                                    case "Reconciled:":
                                        reactivationDates.Add(item.Replace("Reactivation Date:", "").Trim());
                                        nextKeyWord = findKeyWord;
                                        continue;

                                    default:

                                        // Reached by lines that carry no known label. Only
                                        // continuations of symptoms, ingredients and comments are
                                        // kept. Any other continuation line is dropped.
                                        switch (nextKeyWord.ToLower()) // Check for existence of more ehan one of these keywords
                                        {
                                            case "signs/symptoms:":
                                                {
                                                    // Continuation lines are added to the list after
                                                    // being trimmed.
                                                    signsSymptomsList.Add(item.Replace("Signs/symptoms:", "").Trim()); //capture the extra signs' symptoms adding to the collection of objects...
                                                }
                                                break;

                                           
                                            case "ingredients:":
                                                {
                                                    ingredientsList.Add(item.Replace("Ingredients:", "").Trim()); //capture the extra Ingredients adding to the collection of objects...
                                                }
                                                break;
                                            case "comments:":
                                                {
                                                    var extraComment = item.Replace("Comments:", "").Trim();
                                                    // Blank continuation lines inside a comment are
                                                    // skipped, so they add neither a separator nor text.
                                                    if (string.IsNullOrEmpty(extraComment))
                                                        continue;
                                                    // With comments "First" and a continuation "Second",
                                                    // this gives "First\n  Second", and the last list
                                                    // entry becomes "First^Second". If the Comments line
                                                    // was empty, both simply become "Second".
                                                    comments += (string.IsNullOrEmpty(comments)?"":"\n  ") + extraComment;
                                                    // Safe to index here, because the "Comments:" case
                                                    // always adds an entry before nextKeyWord can be
                                                    // "Comments:".
                                                    commentsList[commentsList.Count - 1] += (string.IsNullOrEmpty(commentsList[commentsList.Count -1])?"":"^") + extraComment;
                                                }
                                                break;
                                            default:
                                                // Continuation lines after any other label are
                                                // ignored.
                                                continue;
                                            
                                        }

                                        break;
                                }

                            }
                        }

                        // For inactive records, the first inactivation date, author and reason
                        // become the record's values. If the detail lines lack any of these, the
                        // indexing throws. The catch below then stops processing, and the
                        // remaining rows are not read.
                        if (status == Keys.RecordStatus.Inactive)
                        {
                            inactivationDate = inactivationDates[0];
                            inactivatedBy = inactivatedBies[0];
                            inactivationReason = inactivationReasons[0];
                        }

                        // End of parsing and now assigning the observation to the observations object for use in the solo allergies screen....

                        if (causativeAgent.Length > 0)
                            rowDetails = rowDetails + "Causative Agent: \t\t" + causativeAgent;

                        if (eventAgent.Length > 0)
                            rowDetails = rowDetails + "\nEvent:\t\t\t" + eventAgent;


                        if (signsSymptoms.Length > 0)
                            rowDetails = rowDetails + "\nSigns/Symptoms:\t\t" + signsSymptoms.Trim();

                        if (drugClasses.Length > 0)
                            rowDetails = rowDetails + "\nDrug Classes:\t\t" + drugClasses;

                        if (ingredients.Length > 0)
                            rowDetails = rowDetails + "\nIngredients:\t\t" + ingredients;


                        if (originated.Length > 0)
                            rowDetails = rowDetails + "\nOriginated:\t\t" + originated;

                        if (originationDate.Length > 0)
                            rowDetails = rowDetails + "\nOriginated Date:\t\t" + originationDate;

                        if (verified.Length > 0)
                            rowDetails = rowDetails + "\nVerified:\t\t\t" + verified;

                        if (VerifiedBy.Length > 0)
                            rowDetails = rowDetails + "\nVerified By:\t\t" + VerifiedBy;

                        if (ObHistorical.Length > 0)
                            rowDetails = rowDetails + "\nObserved/Historical:\t" + ObHistorical;

                        if (source.Length > 0)
                            rowDetails = rowDetails + "\nSource:\t\t\t" + source;

                        if (inactivationDate.Length > 0)
                            rowDetails = rowDetails + "\nInactivation Date:\t\t" + inactivationDate;

                        if (inactivationReason.Length > 0)
                            rowDetails = rowDetails + "\nInactivation Reason:\t" + inactivationReason;

                        if (inactivatedBy.Length > 0)
                            rowDetails = rowDetails + "\nInactivatd By:\t\t" + inactivatedBy;

                        if (comments.Length > 0)
                            rowDetails = rowDetails + "\nComments:\t\t" + comments;

                        if (lastmodified.Length > 0)
                            rowDetails = rowDetails + "\nLast Modified:\t\t" + lastmodified;


                        // The list row is split again here to read the id and the raw field 6
                        // value for the record.
                        var entry = nextAdverseData[i];
                        var box2 = entry.Split('^');
                        var allergyId = box2[0];
                        var allergyInactivationTimeStamp = "";
                        // Rows with fewer than seven fields get an empty inactivation timestamp.
                        if (box2.Length > 6)
                            allergyInactivationTimeStamp = box2[6];

                        // A record is only returned when its detail lines gave a causative agent.
                        // Rows without one are dropped.
                        if (causativeAgent.Length > 0)
                        {
                            // When there is no "Last Modified:" line, the origination date is used
                            // instead, so the record still shows a last-change value.
                            if (string.IsNullOrEmpty(lastmodified))
                                lastmodified = originationDate;

                            // SignsSymptomNames splits the display string back on ", ". "HIVES,
                            // RASH" gives two names, and an empty string gives a list holding one
                            // empty string.
                            observations.Add(
                                new RPMSAdverseViewModel
                                {
                                    AllergyId = allergyId,
                                    AllergyInactiveTimeStamp = allergyInactivationTimeStamp,
                                    CausativeAgent = causativeAgent,
                                    Event = eventAgent,
                                    SignsSymptomNames = signsSymptoms.Split(new[] { ", " }, StringSplitOptions.None).ToList(),
                                    DrugClasses = drugClasses,
                                    Ingredients = ingredients,
                                    Originated = originated,
                                    OriginationDate = originationDate,
                                    Verified = verified,
                                    VerifiedBy = VerifiedBy,
                                    ObservedHistorical = ObHistorical,
                                    Source = source,
                                    InactivationDate = inactivationDate,
                                    InactivationReason = inactivationReason,
                                    InactivatedBy = inactivatedBy,
                                    Comments = comments,
                                    LastModified = lastmodified,
                                    RpmsActionCode = action,
                                    Status = status,
                                    SignsSymptomsList = signsSymptomsList
                                });
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in either RPC call or in parsing shows the innermost-first exception
                // text in a message box. The method does not rethrow, so it still returns the
                // records collected so far.
                MessageBox.Show((ex.InnerException ?? ex).ToString());
            }
            
            // Sorts by causative agent in ascending order. OrderBy is stable, so records with the
            // same agent keep the order of the RPC list.
            observations = observations.OrderBy(d => d.CausativeAgent).ToList();

            return observations;
        }

        /// <summary>
        /// Converts an RPC comma-text result into an array of strings, using the Utility routine to
        /// split it into items.
        /// </summary>
        private static IList<string> GetList(string data)
        {
            var list = new ArrayList();
            Utility.CommaTextToList(data, list);
            // The ArrayList is copied into a string array. A non-string element would make this
            // throw an invalid cast exception.
            return (string[])list.ToArray(typeof(string));
        }

        /// <summary>
        /// Returns the caret-separated fields of the SNOMED concept reply, or an empty list when
        /// the RPC reports an error.
        /// </summary>
        public List<string> SNOMEDByConceptID(CSS_Session session, string snomedConceptID)
        {
            var data = new List<string>();
            // The reply is a single caret-delimited string rather than a list, so it is split
            // directly instead of going through GetList.
            var rpcData = session.CallRPCStr("BGOUTL SNMDCONC", snomedConceptID);
            var widget = rpcData.Split('^');
            // A first field beginning with "-" marks an error reply. The second field, if present,
            // is the message shown to the user, and an empty message is shown when it is absent.
            if (widget[0].StartsWith("-"))
            {
                var msg = "";
                if (widget.Length > 1)
                    msg = widget[1];
                Utility.ShowError(msg, "Error retrieving SNOMED data");
            }

            else
            {
                // On success every field is returned in reply order, including field 0.
                data = widget.ToList();
            }

            return data;
        }
  
    }
}
