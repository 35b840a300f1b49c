/*
 * What the problem rows of a reconciliation section share (the patient's own problems, the
 * document's and the reconciled ones): entry number, SNOMED concept, text and selection. Two
 * problems match when they carry the same SNOMED concept, or, without one, the same text.
 */
using sydeLor.ViewModel;
using MSC.VC.Common.Extensions;

namespace sydeLor.Model.Problems
{
    public abstract class ProblemBase : DetailViewModel, IMatchable
    {
        private string _ien;
        private bool _isSelected;
        private string _problemText;
        private string _snomedConceptId;

        public string IEN
        {
            get { return _ien; }
            set
            {
                _ien = value;
                NotifyPropertyChanged(nameof(IEN));
            }
        }

        public virtual bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                NotifyPropertyChanged(nameof(IsSelected));
            }
        }

        public virtual string ProblemText
        {
            get { return _problemText; }
            set
            {
                _problemText = value;
                NotifyPropertyChanged(nameof(ProblemText));
            }
        }

        public virtual string SNOMEDConceptID
        {
            get { return _snomedConceptId; }
            set
            {
                _snomedConceptId = value;
                NotifyPropertyChanged(nameof(SNOMEDConceptID));
            }
        }

        public virtual bool IsMatch(IMatchable other)
        {
            var problem = other as ProblemBase;
            if (problem == null)
                return false;
            if (!string.IsNullOrEmpty(SNOMEDConceptID) || !string.IsNullOrEmpty(problem.SNOMEDConceptID))
                return SNOMEDConceptID == problem.SNOMEDConceptID;
            return !string.IsNullOrEmpty(ProblemText) && ProblemText.EqualsI(problem.ProblemText);
        }
    }
}
