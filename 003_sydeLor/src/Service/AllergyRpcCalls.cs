/*
 * Keeps process-wide caches of allergy reference lists (reaction types, natures of reaction,
 * severities, event types, information sources, and signs and symptoms), and converts between them
 * and the caret-delimited rows exchanged with the server through remote procedure calls. Init
 * starts three loaders: two fill their dictionaries straight away, while the allergy-definition
 * loader publishes its lists and then pages through every sign and symptom in chained background
 * calls. Lookups, searches and GetSymptomIen read and extend the shared _symptoms dictionary under
 * a lock on that dictionary. SaveAllergyReconciledData walks the signed reconciled rows and routes
 * each one to the inactivate, reactivate, entered-in-error or save routine. All of these post
 * subscripted arrays to the same save procedure and collect failures in a shared error list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using MSC.VC.Common;
using CDACommon.VueCentric;
using CDACommon.Debug;
using MSC.VC.Common.Service;
using CDACommon.Service.Message;
using MSC.VC.Common.Extensions;
using MSC.VC.Common.Scripting;
using sydeLor.Model;
using sydeLor.Model.Allergies;
using sydeLor.ViewModel.Allergies;

namespace sydeLor.Service
{
    /// <summary>
    /// This class implements the business rules associated with the RPC-related communication between VistA and the view-model maintained by this application.
    /// </summary>
    public static class AllergyRpcCalls
    {
        // A mapping of the IEN of an allergy type to its object model instance
        private static Dictionary<string, AllergyEventType> _allergyEventTypes;
        // A mapping of the IEN of an information source to its object model instance
        private static Dictionary<string, InformationSource> _informationSources;
        // A mapping of the IEN of a nature of reaction type to its object model instance
        private static Dictionary<string, NatureOfReaction> _naturesOfReaction;
        // A mapping of the IEN of an reaction type to its object model instance
        private static Dictionary<string, ReactionType> _reactions;
        // A mapping of the IEN of a severity to its object model instance
        private static Dictionary<string, Severity> _severities;
        // A mapping of the IEN of a sign or symptom to its object model instance
        private static Dictionary<string, SignSymptom> _symptoms;
        // A list of the IENs of the signs and symptoms Top Ten (from GMR(120.82)
        private static List<SignSymptom> _topTenSymptoms;

        /// <summary>
        /// Gets or sets a value indicating whether the allergy reference data is initialized.
        /// </summary>
        /// <value>
        ///     <c>true</c> if initialized; otherwise, <c>false</c>.
        /// </value>
        public static bool IsInitialized
        {
            // Set only by Init, and only once all three reference loaders have reported through
            // its callback. It stays false while the sign and symptom list is still paging in the
            // background.
            get;
            private set;
        }
        /// <summary>
        /// True from the moment Init starts the loaders until the last one reports completion.
        /// Together with IsInitialized it turns any second Init call into a no-op while loading is
        /// under way.
        /// </summary>
        public static bool IsInitializing
        {
            get;
            private set;
        }

        /// <summary>
        /// Determines if the specified adverse reaction has been asserted already.
        /// </summary>
        /// <param name="selectedItem">The selected item.</param>
        /// <param name="reconciledAdverseVm">The reconciled adverse vm.</param>
        /// <returns></returns>
        public static bool AdverseReactionExists(string selectedItem, IEnumerable<ReconciledAdverseViewModel> reconciledAdverseVm)
        {
            // Asks the server whether the patient already has this agent, sending the name with
            // any angle-bracketed synonyms removed. If the server finds none, it falls back to
            // comparing against the agents already on the reconciled list. isValid ends up true
            // when either route finds a duplicate.
            using (PerformanceTrack.Track())
            {
                bool isValid = RpcClient.CallBool("BEHOART DUPCHK",
                                    Context.Patient.Handle.ToString(),
                                    RemoveSynonymns(selectedItem));

                // The fallback compares the full selected text, synonyms included, with each
                // CausativeAgent in upper case. So "Aspirin" matches "ASPIRIN", but "PENICILLIN
                // <PCN>" does not match "PENICILLIN". The loop keeps going after a hit, and any
                // single match makes the result true.
                if (!isValid)
                {
                    //If the RPMS identifier isn't found in the FileMan DUP index, it is possible that the 
                    //agent may have an unspecified identifier.  If the agent text is a case-insensitive
                    //match, disregarding synonyms (which will not be considered duplicates).
                    foreach (var item in reconciledAdverseVm)
                        if (item.CausativeAgent.ToUpper() == selectedItem.ToUpper())
                            isValid = true;
                }
                return isValid;
            }
        }

        /// <summary>
        /// Allergies the entered in error.
        /// </summary>
        /// <param name="currentItem">The current item.</param>
        /// <param name="errors">The errors.</param>
        /// <returns></returns>
        public static bool EnteredInErrorMessage(ReconciledAdverseViewModel currentItem, IList<AcceptErrorModel> errors)
        {
            using (PerformanceTrack.Track())
            {
                //This is to set a comment that the allergy was entered in error, used for audit purposes
                var comment = new object[]
                {
                    MFunctions.BuildSubscript("GMRAERRCMTS") + "\x01" + "1",
                    MFunctions.BuildSubscript("GMRAERRCMTS", "1") + "\x01" + currentItem.EnteredInErrorComment
                };
                try
                {
                    int retVal = RpcClient.CallInt("BEHOART SAVE",
                                    currentItem.AllergyId,
                                    Context.Patient.Handle,
                                    comment,
                                    "E");

                    // A result below 1 means the server refused the change; that is recorded in
                    // errors, yet the method still returns true. Only an exception makes it return
                    // false, and SaveAllergyReconciledData removes the matching rows whenever it
                    // returns true.
                    if (retVal < 1)
                        errors.Add(new AcceptErrorModel("Allergies", currentItem.CausativeAgent, "RPMS: Entered in Error", "Unable to remove Allergy"));
                }
                catch (Exception ex)
                {
                    // The exception is shown to the user here rather than rethrown, so callers
                    // learn of the failure only through the false result.
                    MessageService.ErrorMessage(ex);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Gets the allergy issues.
        /// </summary>
        /// <param name="allergyCheckViewModels">The allergy check view models.</param>
        public static void GetAllergyIssues(IList<AllergyCheckViewModel> allergyCheckViewModels)
        {
            // Fetches the identifiers of the patient's allergy entries, passes them to the ORWDXC
            // MANUAL call, and appends one AllergyCheckViewModel per returned issue to the
            // caller's list. Any failure is shown to the user and swallowed, so the list may be
            // left partly filled.
            using (PerformanceTrack.Track())
            {
                List<string> checkIds = new List<string>();
                try
                {
                    //get a list of patient allergies
                    List<string> allergies = RpcClient.CallList("BEHORXFN OCALL",
                                                Context.Patient.Handle);

                    //Store IDs of the patient allergies to pass to drugs and foods call
                    checkIds.AddRange(allergies);

                    //The new allcheck backend call differs from commonly used format
                    //for formatting data objects.  Custom input array required.
                    string[] inputArray = new string[checkIds.Count];
                    // Each identifier is sent as a numbered subscript counting from 1. For
                    // example, ids 12 and 40 become subscript 1 with 12 and subscript 2 with 40,
                    // each pair joined by \x01.
                    var counter = 0;
                    foreach (var id in allergies)
                    {
                        inputArray[counter] = MFunctions.BuildSubscript((counter + 1)) + "\x01" + id;
                        counter++;
                    }

                    //Call with the drugs and foods input array.
                    List<string> drugsAndFoods = RpcClient.CallList("ORWDXC MANUAL",
                                                    Context.Patient.Handle,
                                                    inputArray);

                    //iterate over the returned issues
                    foreach (string issue in drugsAndFoods)
                    {
                        // Issue rows are caret-delimited: field 1 becomes the Id and field 3 the
                        // Description. Rows with three or fewer fields are skipped.
                        string[] record = issue.Split('^');
                        if (record.Length > 3)
                        {
                            allergyCheckViewModels.Add(new AllergyCheckViewModel
                            {
                                Id = record[1],
                                Description = record[3]
                            });

                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageService.ErrorMessage(ex);
                }
            }
        }

        /// <summary>
        /// Gets all signs and symptoms.
        /// </summary>
        /// <returns></returns>
        public static ObservableCollection<SignSymptom> GetAllSignsAndSymptoms(bool sort = true, bool floatTopTen = true, bool insertTopTenBreak = true)
        {
            // Returns an empty collection until LoadAllergyData has published both the symptom
            // dictionary and the top-ten list, so callers never receive null from here.
            if (_topTenSymptoms == null || _symptoms == null)
                return new ObservableCollection<SignSymptom>();

            // Locking _symptoms stops the background pager and GetSymptomIen from adding entries
            // while the values are copied out.
            lock (_symptoms)
            {
                List<SignSymptom> allSorted = _symptoms.Values.ToList();
                if (sort)
                    allSorted.Sort((a, b) => string.Compare(a.Name, b.Name, true));
                ObservableCollection<SignSymptom> retVal = new ObservableCollection<SignSymptom>();
                if (floatTopTen)
                    foreach (var item in _topTenSymptoms)
                        retVal.Add(item);
                // The divider row is added only when the top ten are floated. Its IEN of -999 and
                // IsSelectable of false mark it as a visual break rather than a choice.
                if (floatTopTen & insertTopTenBreak)
                    retVal.Add(new SignSymptom()
                    {
                        IEN = "-999",
                        Name = "―――――――――――――――――――――――――",
                        IsSelectable = false
                    });
                // Top-ten items are the same instances that LoadAllergyData put into _symptoms, so
                // Contains skips them here and each symptom appears once. With floatTopTen false,
                // nothing is in retVal yet and every entry is added.
                foreach (var item in allSorted)
                    if (!retVal.Contains(item))
                        retVal.Add(item);

                return retVal;
            }
        }

        /// <summary>
        /// Gets the current symptoms.
        /// </summary>
        /// <param name="symptomString">The symptom string.</param>
        /// <returns></returns>
        public static List<SignSymptom> GetCurrentSymptoms(string symptomString)
        {
            // Turns a comma-separated list of names into cached SignSymptom objects, and returns
            // null when the cache has not been loaded. Pieces are not trimmed and matching
            // compares upper-case forms. So "itch,RASH" finds both names, while "ITCH, RASH"
            // misses the second because of its leading space.
            if (_symptoms == null)
                return null;
            lock (_symptoms)
            {
                string[] splSymptoms = symptomString.Split(',');
                Dictionary<string, SignSymptom>.ValueCollection allSymptoms = _symptoms.Values;
                List<SignSymptom> retVal = new List<SignSymptom>();
                // Output follows the input order, unknown names are dropped without notice, and a
                // name listed twice is returned twice.
                foreach (string splSymptom in splSymptoms)
                {
                    foreach (SignSymptom symptom in allSymptoms)
                    {
                        if (symptom.Name.ToUpper() == splSymptom.ToUpper())
                        {
                            retVal.Add(symptom);
                            break;
                        }
                    }
                }
                return retVal;
            }
        }

        /// <summary>
        /// Gets the event types.
        /// </summary>
        /// <returns></returns>
        public static IList<AllergyEventType> GetEventTypes()
        {
            // Needs LoadAllergyEventTypes to have run; before that the dictionary is null and this
            // throws. Each call builds a new list, so changing it does not alter the cache, though
            // its items are the cached instances.
            return _allergyEventTypes.Values.ToList();
        }

        /// <summary>
        /// Gets the information sources.
        /// </summary>
        /// <returns></returns>
        public static IList<InformationSource> GetInformationSources()
        {
            // Same rule as GetEventTypes: usable only after LoadInformationSources has filled the
            // dictionary.
            return _informationSources.Values.ToList();
        }

        /// <summary>
        /// Gets the matching allergies.
        /// </summary>
        /// <param name="searchStr">The search string.</param>
        /// <returns></returns>
        public static IList<ARMatchItemModel> GetMatchingAllergies(string searchStr)
        {
            // Searches the server for agents matching the typed text. A null or empty search
            // returns an empty list without any remote call.
            using (PerformanceTrack.Track())
            {
                IList<ARMatchItemModel> arItems = new List<ARMatchItemModel>();

                if (!string.IsNullOrEmpty(searchStr))
                {
                    List<string> matchingAgents = RpcClient.CallList("ORWDAL32 ALLERGY MATCH", searchStr);

                    foreach (string agent in matchingAgents)
                    {
                        string strippedString = agent;

                        // A match row may arrive wrapped in double quotes. One leading and one
                        // trailing quote are removed before the row is handed to ARMatchItemModel,
                        // so "\"ABC\"" becomes "ABC".
                        if (strippedString.StartsWith("\""))
                            strippedString = strippedString.Substring(1);

                        if (strippedString.EndsWith("\""))
                            strippedString = strippedString.Substring(0, strippedString.Length - 1);

                        arItems.Add(new ARMatchItemModel(strippedString));
                    }
                }
                return arItems;
            }
        }

        /// <summary>
        /// Gets the natures of reaction.
        /// </summary>
        /// <returns></returns>
        public static IList<NatureOfReaction> GetNaturesOfReaction()
        {
            // Returns an array copy of the cached natures of reaction. The dictionary is null, and
            // this throws, until LoadAllergyData has parsed the definitions.
            return _naturesOfReaction.Values.ToArray();
        }

        /// <summary>
        /// Gets the reactions.
        /// </summary>
        /// <returns></returns>
        public static IList<ReactionType> GetReactions()
        {
            // Reaction types come from the same definitions load and are keyed by code.
            // UpdateWithRPMSAllergyDetails uses that key to resolve a record's reaction.
            return _reactions.Values.ToArray();
        }

        /// <summary>
        /// Gets the symptom ien.
        /// </summary>
        /// <param name="symptom">The symptom.</param>
        /// <returns></returns>
        public static List<SignSymptom> GetSymptomIen(string symptom)
        {
            // Resolves comma-separated symptom names to SignSymptom objects. It checks the shared
            // cache first and falls back to one blocking server search per unknown name, adding
            // each found entry to the cache for later lookups.
            using (PerformanceTrack.Track())
            {
                List<SignSymptom> retVal = new List<SignSymptom>();
                if (string.IsNullOrEmpty(symptom))
                    return retVal;
                // Names are trimmed and empty pieces skipped, so "ITCH, ,RASH" yields two lookups.
                List<string> signs = symptom.Split(',').Select(x => x.Trim()).ToList();
                foreach (var sign in signs)
                {
                    if (string.IsNullOrEmpty(sign))
                        continue;
                   
                    
                    // The lock covers only the cache lookup and is released before the remote
                    // call, so the background pager is not held up while the server is queried.
                    lock (_symptoms)
                    {
                        var existingSign = _symptoms.Values.FirstOrDefault(x=>x.Name.EqualsI(sign));
                        if(existingSign!=null)
                        {
                            retVal.Add(existingSign);
                            continue;
                        }
                    }                           
                    // The search starts just before the name (see FormatForSearch) and takes the
                    // first row whose name field contains the text, case-sensitively. The new
                    // entry keeps the searched text as its Name, not the server's text. A name
                    // with no such row is simply absent from the result.
                    var rawSignsSymptoms = RpcClient.CallList("ORWDAL32 SYMPTOMS", FormatForSearch(sign), 1);
                    foreach (string rawSS in rawSignsSymptoms)
                    {
                        string[] ss = rawSS.Split('^');
                        if (ss[1].Contains(sign))
                        {
                            SignSymptom item = new SignSymptom { Name = sign, IEN = ss[0].Replace("\"", "") };
                            retVal.Add(item);
                            lock (_symptoms)
                            {
                                // Another thread may have cached the same IEN in the meantime, so
                                // the add is guarded against Dictionary's duplicate-key exception.
                                if (!_symptoms.ContainsKey(item.IEN))
                                    _symptoms.Add(item.IEN, item);
                            }
                            break;
                        }
                    }
                }
                return retVal;
            }
        }

        /// <summary>
        /// Gets the symptom ien.
        /// </summary>
        /// <param name="symptoms">The symptoms.</param>
        /// <param name="completed">A callback that is executed after searching is completed.</param>
        public static void GetSymptomIenAsync(IEnumerable<string> symptoms, Action<List<SignSymptom>> completed)
        {
            // Background counterpart of GetSymptomIen: each distinct name is resolved from the
            // cache or by a background search, and completed is called once every name has been
            // checked. A null or empty input calls completed straight away with an empty list.
            using (PerformanceTrack.Track())
            {
                List<SignSymptom> signs = new List<SignSymptom>();

                if (symptoms == null || symptoms.Count() == 0)
                {
                    if (completed != null)
                        completed(signs);
                    return;
                }

                // Distinct drops names that differ only in case, so "Rash" and "RASH" share one
                // flag. completed fires when the last flag turns true, which can happen inside a
                // background callback.
                Dictionary<string, bool> completedChecks = new Dictionary<string, bool>();
                IEnumerable<string> distinctSymptoms = symptoms.Distinct(StringComparer.OrdinalIgnoreCase);
                foreach (var s in distinctSymptoms)
                    completedChecks.Add(s, false);


                foreach (var sign in distinctSymptoms)
                {
                    lock (_symptoms)
                    {
                        var existingSign = _symptoms.Values.FirstOrDefault(x => x.Name.EqualsI(sign));
                        if (existingSign != null)
                        {
                            signs.Add(existingSign);

                            // Cache hits mark their flag immediately. If every name was cached,
                            // the last of these hits calls completed on the calling thread.
                            lock (completedChecks)
                            {
                                completedChecks[sign] = true;
                                if (completedChecks.Values.All(x => x))
                                {
                                    if (completed != null)
                                        completed(signs);
                                }
                            }
                            continue;
                        }
                    }

                    // A cache miss is searched in the background. The callback stores every
                    // returned row in the cache, not only the match, and adds each row whose
                    // trimmed name matches the sign, so one name can contribute several items.
                    RpcClient.BackgroundCallList("ORWDAL32 SYMPTOMS", (records) =>
                    {
                        lock (_symptoms)
                        {
                            foreach (string rawSS in records)
                            {
                                string[] ss = rawSS.Split('^');
                                string name = ss[1].Trim();
                                string ien = ss[0].Replace("\"", "");
                                SignSymptom item = new SignSymptom { Name = name, IEN = ien };
                                if (!_symptoms.ContainsKey(item.IEN))
                                    _symptoms.Add(item.IEN, item);
                                if (name.EqualsI(sign))
                                {
                                    signs.Add(item);
                                }
                            }
                        }


                        // Flag updates and the all-done test share one lock, so the callback that
                        // sets the last remaining flag is the one that invokes completed.
                        lock (completedChecks)
                        {
                            completedChecks[sign] = true;
                            if (completedChecks.Values.All(x => x))
                            {
                                if (completed != null)
                                    completed(signs);
                            }
                        }
                    }, FormatForSearch(sign), 1);
                }
            }
        }

        /// <summary>
        /// Gets the top ten signs and symptoms.
        /// </summary>
        /// <returns></returns>
        public static IList<SignSymptom> GetTopTenSignsAndSymptoms()
        {
            // Returns the cached list itself, not a copy, and returns null until LoadAllergyData
            // has run.
            return _topTenSymptoms;
        }

        /// <summary>
        /// Inativates the allergy.
        /// </summary>
        /// <param name="currentItem">The current item.</param>
        /// <param name="errors">The errors.</param>
        public static bool InativateAllergy(ReconciledAdverseViewModel currentItem, IList<AcceptErrorModel> errors, string actionCode)
        {
            // Inactivates an allergy by posting who did it, when, and a reason to the save
            // procedure with action code "I". The time comes from the session's host clock through
            // TimeDateFormatFlat.
            using (PerformanceTrack.Track())
            {
                string currentDateTime = TimeDateFormatFlat(Context.Session.HostDateTime);
                // The user IEN is the first caret field of the user-info reply. This lookup runs
                // outside the try block, so its failure propagates to the caller instead of being
                // shown here.
                string userInfo = RpcClient.CallString("BEHOUSCX USERINFO", 0);
                string[] splUserInfo = userInfo.Split('^');
                string inactivatingUserIen = splUserInfo[0];

                //Inactivating a reaction requires a date/time and user to identify who inactivated it
                //Without a 'why' reason, this would be tokenized as GMRAINWHY = 15.  I found no
                //downstream consequence of doing that.
                string whyInactivated = "15^" + currentItem.RpmsAction.ToUpper() + "^0";
                // The reason wraps the upper-cased RpmsAction between fixed first and last fields.
                // For example, an action text of "Inactivate" gives "15^INACTIVATE^0".
                var comment = new object[]
                {
                    MFunctions.BuildSubscript("GMRAINACBY") + "\x01" + inactivatingUserIen,
                    MFunctions.BuildSubscript("GMRAINACT") + "\x01" + currentDateTime,
                    MFunctions.BuildSubscript("GMRAINWHY") + "\x01" + whyInactivated
                };
                try
                {
                    string retVal = RpcClient.CallString("BEHOART SAVE",
                                        currentItem.AllergyId,
                                        Context.Patient.Handle,
                                        comment,
                                        "I");
                    // Success is judged by the server echoing the allergy id back. Any other
                    // reply, including an empty one, is logged in errors under the caller's
                    // actionCode, yet the method still returns true.
                    if (retVal != currentItem.AllergyId)
                        errors.Add(new AcceptErrorModel("Allergies", currentItem.CausativeAgent, actionCode, "Unable to Inactivate Allergy"));
                }
                catch (Exception ex)
                {
                    MessageService.ErrorMessage(ex);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Reactivates the allergy.
        /// </summary>
        /// <param name="currentItem">The current item.</param>
        /// <param name="errors">The errors.</param>
        public static bool ReactivateAllergy(ReconciledAdverseViewModel currentItem, IList<AcceptErrorModel> errors)
        {
            // Mirrors InativateAllergy with action code "R", sending only the reactivation time
            // and the reactivating user's IEN. Failures are reported under the fixed label "RPMS:
            // Reactivate".
            using (PerformanceTrack.Track())
            {
                string currentDateTime = TimeDateFormatFlat(Context.Session.HostDateTime);
                string userInfo = RpcClient.CallString("BEHOUSCX USERINFO", 0);
                string[] splUserInfo = userInfo.Split('^');
                string reactivatingUserIen = splUserInfo[0];

                var comment = new object[]
                {
                    MFunctions.BuildSubscript("GMRAINRE") + "\x01" + currentDateTime,
                    MFunctions.BuildSubscript("GMRAINREBY") + "\x01" + reactivatingUserIen
                };
                try
                {
                    string retVal = RpcClient.CallString("BEHOART SAVE",
                                        currentItem.AllergyId,
                                        Context.Patient.Handle,
                                        comment,
                                        "R");

                    // As with inactivation, only an echoed allergy id counts as success, and a
                    // false result means an exception was shown.
                    if (retVal != currentItem.AllergyId)
                        errors.Add(new AcceptErrorModel("Allergies", currentItem.CausativeAgent, "RPMS: Reactivate", "Unable to Reactivate Allergy"));
                }
                catch (Exception ex)
                {
                    MessageService.ErrorMessage(ex);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Saves the allergy.
        /// </summary>
        /// <param name="errors">The errors.</param>
        /// <param name="allergy">The allergy.</param>
        /// <param name="actionText">The action text.</param>
        /// <returns></returns>
        public static bool SaveAllergy(IList<AcceptErrorModel> errors, Allergy allergy, string actionText)
        {
            // Adds or updates an allergy by flattening its fields into subscripted \x01 rows and
            // posting them without an action code. The returned number becomes the allergy's id.
            using (PerformanceTrack.Track())
            {
                List<string> outBoundStr = new List<string>();

                outBoundStr.Add(MFunctions.BuildSubscript("GMRAAGNT") + "\x01" + allergy.ARMatchItem.RawData);

                //Unpack comments
                //needed in-line subscripts 
                string[] splComments = allergy.Comments.Split('\n');
                // Each line of Comments becomes a numbered GMRACMTS row, and the bare GMRACMTS row
                // then gives the line count. "a\nb" gives rows 1 "a" and 2 "b" with count 2, and
                // an empty string still sends one empty row with count 1.
                int idx = 0;
                foreach (var comment in splComments)
                {
                    idx++;
                    string rawComment = comment.Replace("\n", "").Trim();
                    outBoundStr.Add(MFunctions.BuildSubscript("GMRACMTS", idx.ToString()) + "\x01" + rawComment);
                }
                outBoundStr.Add(MFunctions.BuildSubscript("GMRACMTS") + "\x01" + idx.ToString());


                // The nature of reaction is sent as code^name taken from allergy.Reaction.
                // GMRAOBHX is always 0, and GMRASNO carries the event type code.
                outBoundStr.Add(MFunctions.BuildSubscript("GMRANATR") + "\x01" + allergy.Reaction.Code + "^" + allergy.Reaction.Name);
                outBoundStr.Add(MFunctions.BuildSubscript("GMRAOBHX") + "\x01" + "0");
                outBoundStr.Add(MFunctions.BuildSubscript("GMRASNO") + "\x01" + allergy.EventType.Code);
                // The source list is fetched from the server on every save. InfoSourceFormat picks
                // the first row containing the given text and sends an empty value when none does.
                IList<string> infoSources = GetInfoSources();
                outBoundStr.Add(MFunctions.BuildSubscript("GMRASRC") + "\x01" + InfoSourceFormat(infoSources, allergy.SourceOfInfomation));
                // Symptoms are numbered from 1 in list order, each row holding IEN, name, stored
                // date and display date, plus the formatted source when one is set. The bare
                // GMRASYMP row gives the count, so two symptoms send rows 1 and 2 and a count of
                // 2.
                var signCount = 1;
                foreach (var item in allergy.PatientSignsAndSymptoms)
                {
                    var signOutbound = MFunctions.BuildSubscript("GMRASYMP", signCount.ToString()) + "\x01" + item.IEN + "^" + item.Symptom + "^" + item.DateEnteredFileManDateString + "^" + item.DateEnteredText;
                    if (item.Source != null)
                    {
                        signOutbound += "^" + InfoSourceFormat(infoSources, item.Source.Str);
                    }
                    outBoundStr.Add(signOutbound);
                    signCount++;
                }
                outBoundStr.Add(MFunctions.BuildSubscript("GMRASYMP") + "\x01" + (allergy.PatientSignsAndSymptoms.Count).ToString());

                string[] outboundParams = outBoundStr.ToArray();
                try
                {
                    int retVal = RpcClient.CallInt("BEHOART SAVE",
                                    allergy.AllergyId,
                                    Context.Patient.Handle,
                                    outboundParams);
                    // A result below 1 is recorded as a failure, and the message says add when
                    // AllergyId is empty and save otherwise. A positive result becomes AllergyId,
                    // which SaveAllergyReconciledData copies back to the row.
                    if (retVal < 1)
                        errors.Add(new AcceptErrorModel("Allergies", allergy.CausativeAgent, actionText, "Unable to " + (string.IsNullOrEmpty(allergy.AllergyId) ? "add" : "save") + " allergy"));
                    else
                        allergy.AllergyId = retVal.ToString();
                }
                catch (Exception ex)
                {
                    // False is returned only when the call throws; a server refusal still returns
                    // true, with an entry in errors.
                    MessageService.ErrorMessage(ex);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Saves the allergy.
        /// </summary>
        /// <param name="reconciledAdverseViewModels">The reconciled adverse view models.</param>
        public static void SaveAllergyReconciledData(IList<ReconciledAdverseViewModel> reconciledAdverseViewModels)
        {
            // For each signed row, performs one server action chosen by its RPMS action code, or
            // saves it when its CCDA and RPMS codes call for a save. Unsigned rows are left alone.
            // Failures go to ESig.SigningTracker.AcceptErrors rather than being returned.
            using (PerformanceTrack.Track())
            {
                List<ReconciledAdverseViewModel> enteredInErrorList = new List<ReconciledAdverseViewModel>();
                //For each reconciled item that is signed, save
                foreach (var item in reconciledAdverseViewModels)
                {
                    if (item.IsSigned)
                    {
                        // The Allergy is built before the action is chosen, but only the save
                        // branch uses it. The inactivate, reactivate and entered-in-error branches
                        // work from the row itself.
                        Allergy allergy = new Allergy
                        {
                            AllergyId = item.AllergyId,
                            Comments = item.Comments,
                            CausativeAgent = item.CausativeAgent,
                            CausativeAgentObject = item.CausativeAgentObject,
                            EventType = item.EventType,
                            EventCode = item.Event,
                            NatureOfReaction = item.SignsSymptoms,
                            PatientSignsAndSymptoms = item.PatientSignsAndSymptoms,
                            Reaction = item.Reaction
                        };

                        // A missing source defaults to "PATIENT", which is also written back to
                        // the row.
                        if (item.Source == null)
                            item.Source = "PATIENT";
                        allergy.SourceOfInfomation = item.Source;
                        //Inactivated
                        if (item.RpmsActionCode == RpmsActions.InactiveNoLongerAllergic || item.RpmsActionCode == RpmsActions.InactiveTolerableReaction)
                        {
                            InativateAllergy(item, ESig.SigningTracker.AcceptErrors, item.RpmsAction);
                        }
                        //Reactivated
                        else if (item.RpmsActionCode == RpmsActions.Reactivate)
                            ReactivateAllergy(item, ESig.SigningTracker.AcceptErrors);
                        else if (item.RpmsActionCode == RpmsActions.EnteredInError)
                        {
                            // Rows with the same causative agent, compared in upper case, are
                            // queued rather than removed at once. The list is still being
                            // enumerated by the foreach, and changing it there would throw.
                            if (EnteredInErrorMessage(item, ESig.SigningTracker.AcceptErrors))
                                enteredInErrorList.AddRange(reconciledAdverseViewModels.Where(
                                    item1 => item1.CausativeAgent.ToUpper() == item.CausativeAgent.ToUpper()));
                        }
                        else if (item.CcdaActionCode == CcdaActions.Added ||
                                    (item.RpmsActionCode != 0 &&
                                        item.CcdaActionCode != CcdaActions.Redundant &&
                                        item.CcdaActionCode != CcdaActions.NotSignificant
                                    && item.CcdaActionCode != CcdaActions.Discontinued))
                        {
                            // A save happens when the CCDA side marks the row Added, or when an
                            // RPMS action is set and the CCDA action is not Redundant,
                            // NotSignificant or Discontinued. The match item's model supplies the
                            // raw agent data sent as GMRAAGNT, and the id from the save is copied
                            // back to the row.
                            allergy.ARMatchItem = item.ARMatchItem.Model;
                            SaveAllergy(ESig.SigningTracker.AcceptErrors, allergy, item.Actions);
                            item.AllergyId = allergy.AllergyId;
                        }
                    }
                }
                // Removal runs only after every signed row has been processed, so all
                // entered-in-error rows leave the caller's list in one step.
                foreach (var item in enteredInErrorList)
                    reconciledAdverseViewModels.Remove(item);
            }
        }

        /// <summary>
        /// Updates the with RPMS allergy details.
        /// </summary>
        /// <param name="arIEN">The ar ien.</param>
        /// <param name="arRecord">The ar record.</param>
        public static void UpdateWithRPMSAllergyDetails(string arIEN, PatientAllergyRecord arRecord)
        {
            // Loads one allergy entry by IEN and copies its fields into arRecord. Each
            // caret-delimited row starts with a numeric record type that selects the field to
            // fill. Rows with a non-numeric type, type 10, 12 or any unlisted number are ignored.
            using (PerformanceTrack.Track())
            {
                try
                {
                    List<string> data = RpcClient.CallList("BEHOART LOAD",
                                                arIEN,
                                                1);
                    foreach (var item in data)
                    {
                        var record = item.Split('^');
                        int recordType;
                        if (int.TryParse(record[0], out recordType))
                        {
                            switch (recordType)
                            {
                                // Type -1 is the server's error row. Its text becomes the
                                // exception message, which the outer catch shows and then
                                // rethrows.
                                case -1:
                                    throw new Exception(record[1]);
                                case 0:
                                    // Flag rows hold "1" for true; any other value, including an
                                    // empty one, gives false.
                                    arRecord.NoKnownAllergies = record[1] == "1";
                                    break;
                                case 1:
                                    arRecord.Verified = record[1] == "1";
                                    break;
                                case 2:
                                    // The agent row passes fields 1 through 4 to
                                    // CausativeAgent.Get.
                                    arRecord.CausativeAgent = CausativeAgent.Get(
                                            record[1],
                                            record[2],
                                            record[3],
                                            record[4]);
                                    break;
                                case 3:
                                    try
                                    {
                                        // An empty reaction code leaves any existing Reaction
                                        // unchanged. A code missing from the cached reactions is
                                        // dropped by the empty catch, as are unknown severity,
                                        // source and event type codes below.
                                        if (!string.IsNullOrEmpty(record[1]))
                                            arRecord.Reaction = _reactions[record[1]];
                                    }
                                    catch { } //item's RPMS code doesn't exist in mapping - ignore
                                    break;
                                case 4:
                                    arRecord.Observed = record[1] == "1";
                                    break;
                                case 5:
                                    arRecord.Observer = record[1];
                                    break;
                                case 6:
                                    // Field 1 holds a stored date string that
                                    // DateFunctions.FMDateStrToDate turns into a DateTime.
                                    arRecord.ReactionDate = DateFunctions.FMDateStrToDate(record[1]);
                                    break;
                                case 7:
                                    try
                                    {
                                        arRecord.Severity = _severities[record[1]];
                                    }
                                    catch { } //item's RPMS code doesn't exist in mapping - ignore
                                    break;
                                case 8:
                                    // Symptom rows append to the record's list. Unlike the other
                                    // lookups, an unknown source IEN here is not caught locally
                                    // and ends the whole load through the outer catch.
                                    arRecord.SignsSymptoms.Add(new PatientSignSymptom(true)
                                    {
                                        IEN = record[1],
                                        Symptom = record[2],
                                        DateEnteredFileManDateString = record[3],
                                        Source = string.IsNullOrEmpty(record[5]) ? null : _informationSources[record[5]]
                                    });
                                    break;
                                case 9:
                                    // Each comment row adds one line, in the order the server
                                    // sends them.
                                    arRecord.Comments.AddRow(record[1]);
                                    break;
                                case 10:
                                    break;
                                case 11:
                                    try
                                    {
                                        arRecord.AgentInfoSource = _informationSources[record[1]];
                                    }
                                    catch { } //item's RPMS code doesn't exist in mapping - ignore
                                    break;
                                case 13:
                                    try
                                    {
                                        arRecord.EventType = _allergyEventTypes[record[1]];
                                    }
                                    catch { } //item's RPMS code doesn't exist in mapping - ignore
                                    break;
                                case 14:
                                    arRecord.IsSigned = record[1] == "1";
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are shown to the user and then rethrown, so the caller must still
                    // handle the failure.
                    MessageService.ErrorMessage(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Formats a term for a search that starts just before it.
        /// </summary>
        /// <param name="searchTerm">The search term.</param>
        /// <returns></returns>
        private static string FormatForSearch(string searchTerm)
        {
            // Builds a start value just before the term by lowering the trimmed term's last
            // character by one and appending a tilde. "RASH" becomes "RASG~", which sorts ahead of
            // "RASH", so a listing that begins after it reaches names starting with the term. A
            // last character of 'A' or below, such as a digit, becomes '0' instead, so "VITAMIN A"
            // gives "VITAMIN 0~".
            StringBuilder sb = new StringBuilder(searchTerm.Trim());
            char lastChar = sb[sb.Length - 1];
            if (lastChar > 'A')
            {
                sb[sb.Length - 1] = (char)(lastChar - 1);//Get character 1 lower in the alphabet
            }
            else
            {
                sb[sb.Length - 1] = '0';
            }
            return sb.ToString() + "~";
        }

        /// <summary>
        /// Formats the reason.
        /// </summary>
        /// <param name="infoSource">The information source.</param>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        private static string InfoSourceFormat(IEnumerable<string> infoSource, string source)
        {
            // Returns the first source row whose upper-case text contains source, or an empty
            // string when none does. source itself is not upper-cased, so it must be given in
            // capitals to match, as the default "PATIENT" is.
            foreach (string reason in infoSource.Where(item => item.ToUpper().Contains(source)))
                return reason;
            return "";
        }

        /// <summary>
        /// Removes the synonymns.
        /// </summary>
        /// <param name="selectedItem">The selected item.</param>
        /// <returns></returns>
        private static string RemoveSynonymns(string selectedItem)
        {
            // Strips every <...> section and trims the result. For "PENICILLIN <PCN>", < is at 11
            // and > at 15, so the five characters "<PCN>" are removed and "PENICILLIN" is
            // returned. The loop repeats while the first > comes after the first <, so several
            // bracketed synonyms are all removed.
            int startIdx = selectedItem.IndexOf('<');
            int endIdx = selectedItem.IndexOf('>');
            while (startIdx != -1 && endIdx > startIdx)
            {
                string synonymn = selectedItem.Substring(startIdx, endIdx - (startIdx - 1));
                selectedItem = selectedItem.Replace(synonymn, "").Trim();
                startIdx = selectedItem.IndexOf('<');
                endIdx = selectedItem.IndexOf('>');
            }
            return selectedItem;
        }

        /// <summary>
        /// Signs the and symptoms updated.
        /// </summary>
        private static void SignsAndSymptomsUpdated(bool done)
        {
            // Raises OnSignsAndSymptomsUpdated with a null sender, the current number of cached
            // symptoms and the done flag. It reads _symptoms, so it is only called once
            // LoadAllergyData has published that dictionary.
            if (OnSignsAndSymptomsUpdated != null)
                OnSignsAndSymptomsUpdated(null,
                    new SignsSymptomsUpdatedEventArgs(_symptoms.Count, done));
        }

        /// <summary>
        /// Determines whether two causative agents match by comparing their first words.
        /// </summary>
        /// <param name="c1">The first causative agent.</param>
        /// <param name="c2">The second causative agent.</param>
        /// <returns></returns>
        public static bool CausativesMatch(string c1, string c2)
        {
            // Compares only the text before the first space, ignoring case. "PENICILLIN G" and
            // "penicillin V" match, while "AMOXICILLIN" and "AMOXICILLIN/CLAVULANATE" do not,
            // because the second has no space to split on.
            string[] splC1 = c1.Trim().Split(' ');
            string[] splC2 = c2.Trim().Split(' ');
            return (splC1[0].ToUpper() == splC2[0].ToUpper());
        }

        #region events
        /// <summary>
        /// Occurs when [on signs and symptoms fetched].
        /// </summary>
        public static event EventHandler<SignsSymptomsUpdatedEventArgs> OnSignsAndSymptomsUpdated;
        #endregion

        #region initializers
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public static void Init()
        {
            // Starts the three loaders once; later calls while loading or after success do
            // nothing. Each loader reports through onComplete with its own slot in done, and only
            // when all three slots are true do the flags switch to initialized.
            if (!IsInitialized && !IsInitializing)
            {
                IsInitializing = true;
                var done = new bool[3];
                Action<int> onComplete = (int idx) =>
                {
                    done[idx] = true;
                    if (done.All(d => d))
                    {
                        IsInitialized = true;
                        IsInitializing = false;
                    }
               };

                // The information-source and event-type loaders report before returning. The
                // allergy-definition loader reports only after its background symptom paging
                // reaches the end, so Init can return before IsInitialized turns true.
                try
                {
                    LoadInformationSources(() => onComplete(0));
                    LoadAllergyEventTypes(() => onComplete(1));
                    LoadAllergyData(() => onComplete(2));
                }
                catch
                {
                    IsInitializing = false;
                    throw;
                }
            }
        }
        #endregion
        #region Helper Subroutines
        /// <summary>
        /// Times the date format flat.
        /// </summary>
        /// <param name="dt">The dt.</param>
        /// <returns></returns>
        private static string TimeDateFormatFlat(DateTime dt)
        {
            // Builds the integer part from the year's first digit plus one, then its last two
            // digits, two-digit month and two-digit day. The fraction after the period is
            // two-digit hour, minute and second. Any year in the 2000s therefore starts with 3,
            // and 9:05:07 gives .090507.
            int formattedYear = Convert.ToInt32(dt.Year.ToString().Substring(0, 1)) + 1;
            string day = dt.Day.ToString();
            if (day.Length == 1)
                day = "0" + day;
            string month = dt.Month.ToString();
            if (month.Length == 1)
                month = "0" + month;
            string hour = dt.Hour.ToString();
            if (hour.Length == 1)
                hour = "0" + hour;
            string minute = dt.Minute.ToString();
            if (minute.Length == 1)
                minute = "0" + minute;
            string second = dt.Second.ToString();
            if (second.Length == 1)
                second = "0" + second;

            return formattedYear.ToString() + dt.Year.ToString().Substring(2, 2) + month + day + "." + hour + minute + second;
        }
        #endregion

        #region Data Loader Subroutines
        /// <summary>
        /// Gets the allergy details.
        /// </summary>
        /// <param name="allergyIen">The allergy ien.</param>
        /// <returns></returns>
        public static IList<string> GetAllergyDetailRows(string allergyIen)
        {
            // Returns the detail rows for one allergy of the current patient exactly as the server
            // sends them, with no parsing or error handling.
            return RpcClient.CallList("BEHOARCV DETAIL", Context.Patient.Handle, allergyIen);
        }

        /// <summary>
        /// Loads the signs and symptoms starting at the specified text.
        /// </summary>
        /// <param name="start">The starting text.</param>
        public static void LoadSignsAndSymptoms(string start)
        {
            // Fetches one batch of symptoms starting at the upper-cased text and merges new IENs
            // into the cache, keeping existing entries as they are. While merging it sets the
            // pause flag, which holds the background pager in its wait loop until the finally
            // block clears it.
            using (PerformanceTrack.Track())
            {
                List<string> symptoms = RpcClient.CallList("ORWDAL32 SYMPTOMS", start.ToUpper(), 1);
                _pauseSignsAndSymptomsLoad = true;
                try
                {
                    lock (_symptoms)
                    {
                        foreach (string rawSymptom in symptoms)
                        {
                            string[] symptom = rawSymptom.Split('^');
                            string ien = symptom[0];
                            string name = symptom[1];
                            if (!_symptoms.ContainsKey(ien))
                            {
                                SignSymptom s = new SignSymptom { IEN = ien, Name = name, IsSelectable = true };
                                _symptoms.Add(ien, s);
                            }
                        }
                        // The event is raised with done false because this batch says nothing
                        // about whether background paging has finished.
                        SignsAndSymptomsUpdated(false);
                    }
                }
                finally
                {
                    _pauseSignsAndSymptomsLoad = false;
                }
            }
        }

        /// <summary>
        /// SNOMEDs the by concept identifier.
        /// </summary>
        /// <param name="snomedConceptID">The snomed concept identifier.</param>
        /// <returns></returns>
        public static List<string> SNOMEDByConceptID(string snomedConceptID)
        {
            // Looks up one concept and returns its caret fields as a list. A reply whose first
            // field starts with "-" is an error: its second field, if present, is shown to the
            // user and an empty list is returned.
            using (PerformanceTrack.Track())
            {
                List<string> fmData = new List<string>();
                string snomed = RpcClient.CallString("BGOUTL SNMDCONC", snomedConceptID);
                var splSnomed = snomed.Split('^');
                if (splSnomed[0].StartsWith("-"))
                {
                    string origMsg = "";
                    if (splSnomed.Length > 1)
                        origMsg = splSnomed[1];
                    MessageService.ErrorMessage(origMsg,
                        "Error retrieving SNOMED data");
                }
                else
                {
                    fmData = splSnomed.ToList();
                }
                return fmData;
            }
        }

        /// <summary>
        /// Gets the information sources.
        /// </summary>
        /// <returns></returns>
        private static IList<string> GetInfoSources()
        {
            // Uses the same call as LoadInformationSources but returns the raw rows for
            // InfoSourceFormat to search, so every save reads the current list from the server.
            using (PerformanceTrack.Track())
            {
                List<string> outLst = RpcClient.CallList("BEHOARMU REASONS", "S");
                return outLst;
            }
        }

        /// <summary>
        /// Parses the allergy definitions into local collections and only then assigns them to the
        /// shared fields, so the fields move straight from unset to fully filled. The server sends
        /// section headers starting with "~", each followed by caret-delimited rows, and the
        /// current header selects the handler for the rows after it.
        /// </summary>
        private static void LoadAllergyData(Action onComplete)
        {
            using (PerformanceTrack.Track())
            {
                Dictionary<string, AllergyType> allergyTypes = new Dictionary<string, AllergyType>();
                Dictionary<string, ReactionType> reactions = new Dictionary<string, ReactionType>();
                Dictionary<string, NatureOfReaction> naturesOfReaction = new Dictionary<string, NatureOfReaction>();
                Dictionary<string, SignSymptom> symptoms = new Dictionary<string, SignSymptom>();
                List<SignSymptom> topTenSymptoms = new List<SignSymptom>();
                List<ObservedHistorical> observedHistorical = new List<ObservedHistorical>();
                Dictionary<string, Severity> severities = new Dictionary<string, Severity>();

                //code dictionary so new tags can be added easily
                Dictionary<string, Action<string[]>> actionDictionary = new Dictionary<string, Action<string[]>>()
                {
                    {"~Allergy Types",
                        (parts) =>
                        {
                            // Any leading 'i' is trimmed from the code, so a row "i5^Name" gives
                            // code "5". A repeated code makes Dictionary.Add throw, which the
                            // catch below shows and rethrows.
                            AllergyType allergyType = new AllergyType { Code = parts[0].TrimStart('i'), Name = parts[1] };
                            allergyTypes.Add(allergyType.Code, allergyType);
                        }
                    },
                    {"~Reactions",
                        (parts) =>
                        {
                            ReactionType reaction = new ReactionType { Code = parts[0].TrimStart('i'), Name = parts[1] };
                            reactions.Add(reaction.Code, reaction);
                        }
                    },
                    {"~Nature of Reaction",
                        (parts) =>
                        {
                            NatureOfReaction nature = new NatureOfReaction { Code = parts[0].TrimStart('i'), Name = parts[1] };
                            naturesOfReaction.Add(nature.Code, nature);
                        }
                    },

                    {"~Top Ten",
                        (parts) =>
                        {
                            // Each top-ten row goes into both the top-ten list and the symptom
                            // dictionary as the same instance. That shared instance is what lets
                            // GetAllSignsAndSymptoms skip it when listing the rest.
                            SignSymptom symptom = new SignSymptom { IEN = parts[0].TrimStart('i'), Name = parts[1], IsSelectable = true };
                            topTenSymptoms.Add(symptom);
                            symptoms.Add(symptom.IEN, symptom);
                        }
                    },
                    {"~Observ/Hist",
                        (parts) =>
                        {
                            ObservedHistorical observed = new ObservedHistorical { Code = parts[0].TrimStart('i'), Name = parts[1] };
                            observedHistorical.Add(observed);
                        }
                    },
                    {"~Severity",
                        (parts) =>
                        {
                            Severity severity = new Severity { Code = parts[0].TrimStart('i'), Name = parts[1] };
                            severities.Add(severity.Code, severity);
                        }
                    }
                 };

                try
                {
                    // A data row before any header leaves actionFunction null, and a header
                    // missing from actionDictionary throws KeyNotFoundException. Either failure
                    // ends in the catch, which shows and rethrows it.
                    List<string> allData = RpcClient.CallList("ORWDAL32 DEF");
                    Action<string[]> actionFunction = null;
                    foreach (string lines in allData)
                    {
                        if (lines.StartsWith("~"))
                        {
                            actionFunction = actionDictionary[lines];
                        }
                        else
                        {
                            var parts = lines.Split('^');
                            actionFunction(parts);
                        }
                    }

                    // Each dictionary is replaced whole. The update event that follows reports
                    // only the top-ten count, since paging has not yet started.
                    _reactions = reactions;
                    _naturesOfReaction = naturesOfReaction;
                    _symptoms = symptoms;
                    _topTenSymptoms = topTenSymptoms;
                    _severities = severities;
                    SignsAndSymptomsUpdated(false);
                    // onComplete is passed on to the pager, so Init's third slot is marked only
                    // after every symptom batch has been read, starting from an empty start value.
                    LoadSignsAndSymptoms(onComplete, string.Empty);
                }
                catch (Exception ex)
                {
                    MessageService.ErrorMessage(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Loads the allergy event types.
        /// </summary>
        private static void LoadAllergyEventTypes(Action onComplete)
        {
            // Reads code^name^SNOMED rows into a new dictionary keyed by code and swaps it in
            // whole. onComplete runs only on success, so a failed load, which is shown and
            // rethrown, never marks its slot in Init.
            using (PerformanceTrack.Track())
            {
                try
                {
                    List<string> data = RpcClient.CallList("BEHOARMU SNOMED");

                    Dictionary<string, AllergyEventType> retVal = new Dictionary<string, AllergyEventType>();
                    foreach (string item in data)
                    {
                        var record = item.Split('^');
                        AllergyEventType objItem = new AllergyEventType { Code = record[0], Name = record[1], SNOMED = record[2] };
                        retVal.Add(objItem.Code, objItem);
                    }
                    _allergyEventTypes = retVal;
                    onComplete();
                }
                catch (Exception ex)
                {
                    MessageService.ErrorMessage(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Loads the information sources.
        /// </summary>
        private static void LoadInformationSources(Action onComplete)
        {
            // Follows the same pattern as LoadAllergyEventTypes for IEN^text source rows. These
            // entries back GetInformationSources and the source lookups in
            // UpdateWithRPMSAllergyDetails.
            using (PerformanceTrack.Track())
            {
                try
                {
                    List<string> data = RpcClient.CallList("BEHOARMU REASONS", "S");

                    Dictionary<string, InformationSource> retVal = new Dictionary<string, InformationSource>();
                    foreach (string item in data)
                    {
                        var record = item.Split('^');
                        InformationSource objItem = new InformationSource { SIEN = record[0], Str = record[1] };
                        retVal.Add(objItem.SIEN, objItem);
                    }
                    _informationSources = retVal;
                    onComplete();
                }
                catch (Exception ex)
                {
                    MessageService.ErrorMessage(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Loads all signs and symptoms in the background, one batch after another.
        /// </summary>
        private static void LoadSignsAndSymptoms(Action onComplete, string start)
        {
            // Pages through the whole symptom list one background call at a time. Each batch
            // starts at the last name of the previous one, merges new IENs into the cache and
            // raises the update event, and its callback then schedules the next batch.
            using (PerformanceTrack.Track().Comment("Starting after: "+start))
            {
                try
                {
                    bool done = false;
                    string name = start;
                    RpcClient.BackgroundCallList("ORWDAL32 SYMPTOMS", (records) =>
                    {
                        if (records.Length > 0)
                        {
                            //Pause loading if we are in the middle of searching for a symptom.
                            while (_pauseSignsAndSymptomsLoad) { }
                            foreach (var currentRecord in records)
                            {
                                var parts = currentRecord.Split('^');
                                // A batch holding only the record named by the start value means
                                // no names remain past it. For a start of "HIVES", a reply of just
                                // "HIVES" sets done, and that row is not re-added.
                                if (records.Length == 1 && name == parts[1])
                                {
                                    //Found the same record stop loading.
                                    done = true;
                                    continue;
                                }
                                var ien = parts[0];
                                // name advances to each row's name, so after the loop it holds the
                                // batch's last name and becomes the next start value.
                                name = parts[1];
                                lock (_symptoms)
                                {
                                    // Only new IENs are added, so rows already cached by a search
                                    // or an overlapping batch keep their first-seen name.
                                    if (!_symptoms.ContainsKey(ien))
                                    {
                                        SignSymptom s = new SignSymptom { IEN = ien, Name = name, IsSelectable = true };
                                        _symptoms.Add(ien, s);
                                    }
                                }
                            }
                            SignsAndSymptomsUpdated(done);
                        }
                        else
                            done = true; // nothing after the start: the list is complete
                        // On the last batch, onComplete reports to Init and paging stops.
                        // Otherwise the method calls itself with the new start value, chaining one
                        // background call per batch instead of looping.
                        if (done)
                        {
                            onComplete();
                            return;
                        }
                        LoadSignsAndSymptoms(onComplete, name);
                    }, name, 1);
                }
                catch (Exception ex)
                {
                    MessageService.ErrorMessage(ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// Set by the public LoadSignsAndSymptoms while it merges its batch, and read by the
        /// background pager, which waits while it is true so the two merges do not run at the same
        /// time.
        /// </summary>
        static bool _pauseSignsAndSymptomsLoad = false;
        #endregion
    }

}
