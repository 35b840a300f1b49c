using System;
using System.Collections.Generic;
using System.Linq;
using sydeLor.Service.ProblemSupport;

namespace sydeLor.Model.Problems
{
    public class RpmsProblemRecord : BaseModel
    {
        #region Data
        private bool _isSelected = false;
        ProblemRecord _problem;
        #endregion

        #region Bindable Properties

        /// <summary>
        /// The originating patient problem record
        /// </summary>
        public ProblemRecord Problem
        {
            get { return _problem; }
            set { _problem = value; }
        }

        #region Data
        ReconciledProblemRecord _reconciledRecord;
        #endregion

        /// <summary>
        /// Denotes whether or not this problem list row is selected or not.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                // Notifies even when the value is unchanged.
                NotifyPropertyChanged("IsSelected");
            }
        }

        public string LastDateText
        {
            get
            {
                // Problem must be non-null. Every getter except HasCommitments dereferences it
                // without a check.
                return Problem.EnteredDate.ToShortDateString();
            }
        }

        /// <summary>
        /// When the patient's condition began
        /// </summary>
        public IPDate Onset
        {
            get
            {
                // Throws if the stored onset cannot be cast to IPDate.
                return (IPDate)Problem.OnsetDate;
            }
        }

        /// <summary>
        /// The visual description of the onset julian date
        /// </summary>
        public string OnsetText
        {
            get
            {
                return Onset.Display;
            }
        }

        /// <summary>
        /// The concise patient's condition description
        /// </summary>
        public string ProblemText
        {
            get
            {
                //  Emperically, mapped BEHE descriptions fit remarkably well
                if (!string.IsNullOrEmpty(Problem.ProviderText))
                {
                    // Both present gives e.g. "Asthma|mild". If both are empty, SNOMEDDesc is
                    // returned as is, possibly null.
                    if (!string.IsNullOrEmpty(Problem.SNOMEDDesc))
                        return string.Format("{0}|{1}", Problem.SNOMEDDesc, Problem.ProviderText);
                    else
                        return Problem.ProviderText;
                }
                else
                    return Problem.SNOMEDDesc;

            }
            
        }

        /// <summary>
        /// A string that describes all the aspects of this problem record.
        /// </summary>
        public string RowDetails
        {
            get
            {
                // Values follow tab-aligned labels, one per line. A null field shows as empty
                // text.
                return 
                    "Problem ID:\t" + Problem.ProblemID + "\n" +
                    "Problem:\t\t" + ProblemText + "\n" +
                    "ID:\t\t" + Problem.ID + "\n" +
                    "Mapped ICD:\t" + Problem.ICD + "\n" +
                    "Status:\t\t" + StatusText + "\n" +
                    "Description:\t" + Problem.SNOMEDDesc + "\n" +
                    "Onset:\t\t" + OnsetText + "\n" +
                    "Date Entered:\t" + Problem.EnteredDate.ToShortDateString() + "\n" +
                    "Recorded By:\t" + Problem.EnteredBy + "\n" +
                    "Concept Code:\t" + Problem.SNOMEDConceptID + "\n" +
                    "Desc Code:\t" + Problem.SNOMEDDescID;
            }
        }

        /// <summary>
        /// The visual description of the patient's condition state
        /// </summary>
        public string StatusText
        {
            get
            {
                // Status and its Name must both be non-null. Upper-casing uses the current
                // culture.
                return Problem.Status.Name.ToUpper();
            }
        }

        public ReconciledProblemRecord ReconciledRecord
        {
            get { return _reconciledRecord; }
            set { _reconciledRecord = value; }
        }

        /// <summary>
        /// A concise description of the treatments assigned to this patient
        /// problem record
        /// </summary>
        public IEnumerable<string> TreatmentSummary
        {
            get
            {
                // Treatments must be non-null. The query is lazy and re-runs on each enumeration.
                return Problem.Treatments.Select(t => t.SNOMEDDesc);
            }
        }

        /// <summary>
        /// Bindable whether or not this problem record has treatments
        /// </summary>
        public bool HasCommitments
        {
            get
            {
                // This is the only getter that tolerates a null Problem, returning false for it.
                if (Problem != null)
                {
                    // Throws if Treatments is null, while the later collections are null-checked
                    // and skipped.
                    if (Enumerable.Any(TreatmentSummary))
                        return true;
                    if (Problem.CarePlans!=null)
                      if (Problem.CarePlans.Count>0)
                        return true;
                    if (Problem.GoalNotes!=null)
                      if (Problem.GoalNotes.Count>0)
                        return true;
                    if (Problem.VisitInstructions!=null)
                      if (Problem.VisitInstructions.Count>0)
                        return true;
                }
                return false;
            }
        }

        #endregion

        #region Constructors


        /// <summary>
        /// Not null-checked, so a null problem surfaces later in the getters.
        /// </summary>
        public RpmsProblemRecord(ProblemRecord problem)
        {
            Problem = problem;
        }
        #endregion
    }
}
