/*
 * A row of the reconciled problems: the problem as it will be saved (Problem), the patient's own
 * problem it stands for (RPMSRecord, none for an added one), the actions taken on either side and
 * whether it is signed. Like the other reconciled rows, an action on the document's side that
 * excludes one on the patient's side resets that to Reviewed, No Action, and the other way round.
 */
using System.Collections.Generic;
using sydeLor.ViewModel.Problems;

namespace sydeLor.Model.Problems
{
    public class ReconciledProblemRecord : ProblemBase, IReconciledObject
    {
        private CcdaActions _ccdaActionCode = CcdaActions.Blank;
        private RpmsActions _rpmsActionCode = RpmsActions.ReviewedNoAction;
        private bool _isSigned;
        private RpmsProblemRecord _problem;

        public ReconciledProblemRecord()
        {
        }

        public ReconciledProblemRecord(RpmsProblemRecord problem)
        {
            Problem = problem;
        }

        public RpmsProblemRecord Problem
        {
            get { return _problem; }
            set
            {
                _problem = value;
                NotifyPropertyChanged(nameof(Problem));
                NotifyPropertyChanged(nameof(ProblemText));
            }
        }

        public RpmsProblemRecord RPMSRecord { get; set; }

        public override string ProblemText => Problem?.ProblemText;

        public override string SNOMEDConceptID => Problem?.SNOMEDConceptID;

        public string Actions
        {
            get
            {
                if (CcdaActionCode == CcdaActions.Blank) return RpmsActionCode.Text();
                if (RpmsActionCode == RpmsActions.ReviewedNoAction &&
                    (CcdaActionCode == CcdaActions.Added || CcdaActionCode == CcdaActions.NotSignificant))
                    return CcdaActionCode.Text();
                return RpmsActionCode.Text() + " | " + CcdaActionCode.Text();
            }
        }

        public CcdaActions CcdaActionCode
        {
            get { return _ccdaActionCode; }
            set
            {
                _ccdaActionCode = value;
                if (_ccdaActionCode.ExcludesRpmsCode())
                    RpmsActionCode = RpmsActions.ReviewedNoAction;
                NotifyPropertyChanged(nameof(CcdaActionCode));
                NotifyPropertyChanged(nameof(Actions));
            }
        }

        public RpmsActions RpmsActionCode
        {
            get { return _rpmsActionCode; }
            set
            {
                _rpmsActionCode = value;
                if (_rpmsActionCode.ExcludesCcdaCode(CcdaActionCode))
                    CcdaActionCode = CcdaActions.Blank;
                NotifyPropertyChanged(nameof(RpmsActionCode));
                NotifyPropertyChanged(nameof(Actions));
            }
        }

        public bool IsSigned
        {
            get { return _isSigned; }
            set
            {
                _isSigned = value;
                NotifyPropertyChanged(nameof(IsSigned));
            }
        }

        /// <summary>How an entered-in-error problem is deleted (BGOPROB DEL), and the reason given for "other".</summary>
        public string DeleteType { get; set; }

        public string OtherReason { get; set; }

        /// <summary>The comment given when the problem was added.</summary>
        public string FirstComment { get; set; }

        /// <summary>The document image the problem came from, and the document's source.</summary>
        public string ImageIEN { get; set; }

        public string Source { get; set; }

        protected override Dictionary<string, string> GetRowDetailMap()
        {
            return new Dictionary<string, string>
            {
                { "Problem:", ProblemText },
                { "Action:", Actions },
                { "Source:", Source },
            };
        }
    }
}
