/*
 * Holds the agent text and selection state for bindings, and answers matching through IsMatch,
 * which hands off to MatchesCausative to compare only the first space-separated token.
 */
using System;
using System.Collections.Generic;
using sydeLor.Model;
using System.Diagnostics;

namespace sydeLor.ViewModel.Allergies
{
    [DebuggerDisplay("Allergy: '{CausativeAgent}' Selected: {IsSelected}")]
    public abstract class AllergyBaseVm : DetailViewModel, IMatchable, ISelectable
    {
        protected bool _isSelected = false;
        private string _causativeAgent;
        public string CausativeAgent
        {
            get { return _causativeAgent; }
            set
            {
                _causativeAgent = value;
                NotifyPropertyChanged("CausativeAgent");
                // Unlike IsSelected, this setter notifies even when the value is unchanged, and it
                // also refreshes the detail text.
                _raiseDetailTextChanged();
            }
        }

        public virtual bool IsSelected
        {
            get { return _isSelected; }
            set { if (_isSelected == value) return; _isSelected = value; NotifyPropertyChanged("IsSelected"); }
        }

        public bool IsMatch(IMatchable other)
        {
            // A null or non-allergy argument yields null here, so the method returns false.
            AllergyBaseVm otherVm = other as AllergyBaseVm;
            if (otherVm != null)
            {
                return MatchesCausative(otherVm.CausativeAgent);
            }
            return false;
        }

        public bool MatchesCausative(string otherCausative)
        {
            if (string.IsNullOrEmpty(CausativeAgent) || string.IsNullOrEmpty(otherCausative))
                return false;
            // Splitting on spaces skips empty tokens, so leading spaces are ignored;
            // "Penicillin G" and "penicillin V" both reduce to "PENICILLIN" and match.
            string[] splitCausativeDescription = CausativeAgent.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string[] splitOtherCausative = otherCausative.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (splitCausativeDescription.Length == 0 || splitOtherCausative.Length == 0)
                return false;
            return splitCausativeDescription[0].ToUpper() == splitOtherCausative[0].ToUpper();
        }

        protected override Dictionary<string, string> GetRowDetailMap()
        {
            return null;
        }
    }
}
