/*
 * Wraps one reconciled allergy, medication or problem as an electronic-signature entry and builds
 * the caret-delimited strings that describe it. Each constructor sets the item through one of
 * three properties. That setter records the kind in ESIG_ID and stores the object in one shared
 * field, and the getters hand it back only for the matching kind, so at most one of them is
 * non-null. GroupName, ID_String, ItemText and ListItem then branch on that kind, and setting
 * IsSigned copies the flag onto the wrapped item. The user and visit strings are read from the
 * session context once, when the object is created.
 */
using BEHESigService;
using System;
using sydeLor.Service;
using sydeLor.ViewModel.Allergies;
using sydeLor.ViewModel.Medications;
using sydeLor.Model.Problems;
using CDACommon.VueCentric;

namespace sydeLor.Model
{
    public class ESigInfo
    {
        /// <summary>
        /// The setter reads value.Value whenever an item is wrapped, so IsSigned must not be
        /// assigned null in that state.
        /// </summary>
        private bool? _isSigned = false;
        /// <summary>
        /// Shared by all instances and advanced only by GetESIG_ID, so two identifiers generated
        /// with the same timestamp still differ by their numeric suffix.
        /// </summary>
        private static uint _tempIen;
        /// <summary>
        /// Captured once per instance; problem and allergy strings use it, while medication strings
        /// read the encounter provider at call time instead.
        /// </summary>
        private readonly string _userID = Context.User.Handle.ToString();
        private readonly string _visitStr = Context.Encounter.VisitStr;

        /// <summary>
        /// Holds whichever reconciled item was set last; typed access goes through the three
        /// Reconciled properties, which cast it according to ESIG_ID.
        /// </summary>
        private object _reconObject;

        /// <summary>
        /// The item is assigned before IsSigned so that the IsSigned setter also clears the wrapped
        /// item's own flag.
        /// </summary>
        public ESigInfo(string esigIEN, ReconciledAdverseViewModel reconciledAllergy, TxSignState signState)
        {
            ESIG_IEN = esigIEN;
            ReconciledAllergy = reconciledAllergy;
            SignState = signState;
            IsSigned = false;
        }

        public ESigInfo(string esigIEN, ReconciledMedicationsViewModel reconciledMedication, TxSignState signState)
        {
            ESIG_IEN = esigIEN;
            ReconciledMedication = reconciledMedication;
            SignState = signState;
            IsSigned = false;
        }

        public ESigInfo(string esigIEN, ReconciledProblemRecord reconciledProblem, TxSignState signState)
        {
            ESIG_IEN = esigIEN;
            ReconciledProblem = reconciledProblem;
            SignState = signState;
            IsSigned = false;
        }

        public ESigType ESIG_ID { get; private set; }
        public string ESIG_IEN { get; private set; }

        /// <summary>
        /// Each group name starts with a space; a kind with no case yields an empty string.
        /// </summary>
        public string GroupName
        {
            get
            {
                var groupName = "";

                switch (ESIG_ID)
                {
                    case ESigType.Problem:
                        groupName = " Reconciled Problems";
                        break;
                    case ESigType.Medication:
                        groupName = " Reconciled Medications";
                        break;
                    case ESigType.Allergy:
                        groupName = " Adverse Reaction Reconciliation";
                        break;
                }

                return groupName;
            }
        }

        /// <summary>
        /// Builds a caret-delimited record containing a {0} placeholder, then the sub-action is
        /// put in place of that placeholder. A problem comes out as
        /// IEN^PROBLEM^REVIEWED^visit^user^text^concept id. The result is empty when no item is
        /// wrapped.
        /// </summary>
        public string ID_String
        {
            get
            {
                var result = "";
                var str = "";
                var subAction = "";

                switch (ESIG_ID)
                {
                    case ESigType.Problem:
                        
                        if (ReconciledProblem != null)
                        {
                            str = ESIG_IEN + "^PROBLEM^{0}^" + _visitStr + "^" + _userID + "^" + ReconciledProblem.ProblemText + "^" + ReconciledProblem.Problem.SNOMEDConceptID;
                            subAction = "REVIEWED";

                            // UPDATED for local Added, Changed or EnteredInError, or outside
                            // Added. For example, local ReviewedNoAction with outside Blank stays
                            // REVIEWED.
                            if (ReconciledProblem.RpmsActionCode == RpmsActions.Added ||
                                ReconciledProblem.RpmsActionCode == RpmsActions.Changed ||
                                ReconciledProblem.RpmsActionCode == RpmsActions.EnteredInError ||
                                ReconciledProblem.CcdaActionCode == CcdaActions.Added)
                                subAction = "UPDATED";
                        }

                        break;
                    case ESigType.Medication:
                        if (ReconciledMedication != null)
                        {
                            // Medication records put the current encounter provider in the user
                            // position, read at each call.
                            str = ESIG_IEN + "^MEDICATION^{0}^" + _visitStr + "^" + Context.Encounter.Provider.ToString() + "^" + ReconciledMedication.Medication.Name + "^" + ReconciledMedication.Medication.RxNorm;
                            subAction = "REVIEWED";

                            // Only order actions count. A local Changed gives UPDATED, but an
                            // outside plain Added stays REVIEWED, because the outside order test
                            // covers only the two medication adds.
                            if (ReconciledMedication.RpmsActionCode.IsOrderAction() || ReconciledMedication.CcdaActionCode.IsOrderAction())
                                subAction = "UPDATED";
                        }

                        break;
                    case ESigType.Allergy:
                        if (ReconciledAllergy != null)
                        {
                            // The placeholder sits directly after the IEN with no caret, because
                            // the allergy sub-action strings carry their own delimiters and
                            // category name.
                            str = ESIG_IEN + "{0}" + _visitStr + "^" + _userID + "^" + ReconciledAllergy.Title + "^" + ReconciledAllergy.CausativeAgent;
                            subAction = "^ADVERSE REACTION^REVIEWED^";

                            // The getter writes back to the allergy, clearing AllergyId when it is
                            // "0" or the item is an outside add. ListItem reads the same field, so
                            // after ID_String runs, ListItem gives "A^" instead of "A^0".
                            if (ReconciledAllergy.AllergyId == "0" || ReconciledAllergy.CcdaActionCode == CcdaActions.Added)
                                ReconciledAllergy.AllergyId = "";

                            // Any non-zero local code marks the allergy UPDATED, unlike problems,
                            // which check specific codes.
                            if (ReconciledAllergy.RpmsActionCode != 0 || ReconciledAllergy.CcdaActionCode == CcdaActions.Added)
                                subAction = "^ADVERSE REACTION^UPDATED^";
                        }

                        break;
                }

                if (!String.IsNullOrEmpty(str))
                {
                    var index = str.IndexOf("{0}", StringComparison.Ordinal);
                    result = str.Substring(0, index) + subAction + str.Substring(index + 3);
                }

                return result;
            }
        }

        /// <summary>
        /// Stores the flag, then mirrors it onto whichever item is wrapped; with no item only the
        /// local flag changes.
        /// </summary>
        public bool? IsSigned
        {
            get { return _isSigned; }
            set
            {
                _isSigned = value;

                switch (ESIG_ID)
                {
                    case ESigType.Problem:
                        if (ReconciledProblem != null)
                            ReconciledProblem.IsSigned = value.Value;
                        break;
                    case ESigType.Medication:
                        if (ReconciledMedication != null)
                            ReconciledMedication.IsSigned = value.Value;
                        break;
                    case ESigType.Allergy:
                        if (ReconciledAllergy != null)
                            ReconciledAllergy.IsSigned = value.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// Formats as "action: term", so Actions text X and causative agent Y give "X: Y". An empty
        /// term yields an empty string even when action text exists.
        /// </summary>
        public string ItemText
        {
            get
            {
                var itemText = "";
                var term = "";
                var action = "";

                switch (ESIG_ID)
                {
                    case ESigType.Problem:
                        if (ReconciledProblem != null)
                        {
                            term = ReconciledProblem.Problem.SNOMEDDesc;
                            action = ReconciledProblem.Actions;
                        }
                        break;
                    case ESigType.Medication:
                        if (ReconciledMedication != null)
                        {
                            term = ReconciledMedication.Medication.Name;
                            action = ReconciledMedication.Actions;
                        }
                        break;
                    case ESigType.Allergy:
                        if (ReconciledAllergy != null)
                        {
                            term = ReconciledAllergy.CausativeAgent;
                            action = ReconciledAllergy.Actions;
                        }
                        break;
                }

                if (!String.IsNullOrEmpty(term))
                    itemText = String.Format("{0}: {1}", action, term);

                return itemText;
            }
        }

        /// <summary>
        /// A one-letter kind code, a caret and the item's identifier; a problem with IEN 123 gives
        /// "P^123".
        /// </summary>
        public string ListItem
        {
            get
            {
                var result = "";
                string id = "";
                string value = "";

                switch (ESIG_ID)
                {
                    case ESigType.Problem:
                        if (ReconciledProblem != null)
                        {
                            id = "P";
                            value = ReconciledProblem.Problem.IEN;
                        }
                        break;
                    case ESigType.Medication:
                        if (ReconciledMedication != null)
                        {
                            id = "M";
                            value = ReconciledMedication.Medication.Ien;
                        }
                        break;
                    case ESigType.Allergy:
                        if (ReconciledAllergy != null)
                        {
                            id = "A";
                            value = ReconciledAllergy.AllergyId;
                        }
                        break;
                }

                if (!String.IsNullOrEmpty(id))
                    result = String.Format("{0}^{1}", id, value);

                return result;
            }
        }

        /// <summary>
        /// The getter returns null instead of failing a cast when another kind is stored. The
        /// setter switches the kind even when given null.
        /// </summary>
        public ReconciledAdverseViewModel ReconciledAllergy
        {
            get
            {
                ReconciledAdverseViewModel result = null;

                if (ESIG_ID == ESigType.Allergy)
                    result = (ReconciledAdverseViewModel)_reconObject;

                return result;
            }
            set
            {
                ESIG_ID = ESigType.Allergy;
                _reconObject = value;
            }
        }

        public ReconciledMedicationsViewModel ReconciledMedication
        {
            get
            {
                ReconciledMedicationsViewModel result = null;

                if (ESIG_ID == ESigType.Medication)
                    result = (ReconciledMedicationsViewModel)_reconObject;

                return result;
            }
            set
            {
                ESIG_ID = ESigType.Medication;
                _reconObject = value;
            }
        }

        public ReconciledProblemRecord ReconciledProblem
        {
            get
            {
                ReconciledProblemRecord result = null;

                if (ESIG_ID == ESigType.Problem)
                    result = (ReconciledProblemRecord)_reconObject;

                return result;
            }
            set
            {
                ESIG_ID = ESigType.Problem;
                _reconObject = value;
            }
        }

        public TxSignState SignState { get; private set; }

        /// <summary>
        /// Returns the given ien unchanged unless it is "0" or empty, or the actions text contains
        /// ADD in any letter case; otherwise it generates a new identifier. For example, "45" with
        /// "Reviewed" returns "45", while "45" with "Added" gets a generated one.
        /// </summary>
        public static string GetESIG_ID(string ien, string actions, string type)
        {
            var result = ien;

            if (!(result == "0" || string.IsNullOrEmpty(result)) && !actions.ToUpper().Contains("ADD"))
                return result;

            // Type prefix, host timestamp and counter; the post-increment appends the current
            // counter value before advancing it, so the first call appends 0.
            result = type + Context.Session.HostDateTime.ToString("yyyyMMddHHmmssFFFFF") + _tempIen++;

            return result;
        }

    }
}
