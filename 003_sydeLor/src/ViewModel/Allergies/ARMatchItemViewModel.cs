/*
 * A node of the agent tree of the allergy dialog (ORWDAL32 ALLERGY MATCH): the header, the files
 * searched and the agents found in them. Selecting a node tells whoever listens to OnItemSelected;
 * an agent gives its causative agent and its reaction type.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using sydeLor.Model;
using sydeLor.Model.Allergies;
using sydeLor.Service;
using ViewModelBase = CDACommon.ViewModel.BaseViewModel;

namespace sydeLor.ViewModel.Allergies
{
    public class ARMatchItemViewModel : ViewModelBase
    {
        private bool _isSelected;

        public ARMatchItemViewModel(ARMatchItemModel model)
        {
            Model = model;
        }

        public event Action<ARMatchItemViewModel> OnItemSelected;

        public ARMatchItemModel Model { get; }

        public ObservableCollection<ARMatchItemViewModel> Children { get; } = new ObservableCollection<ARMatchItemViewModel>();

        /// <summary>The node's text; the header's "{0} matches found" counts the agents under it.</summary>
        public string Name => string.Format(Model.Name, Children.Sum(c => c.Children.Count));

        public CausativeAgent CausativeAgent => CausativeAgent.Get(Model.IEN.ToString(), Model.Name, Model.TargetGlobal, "");

        public ReactionType Reaction => AllergyRpcCalls.GetReactions().FirstOrDefault(r => r.Code == Model.ReactionCode);

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                NotifyPropertyChanged(nameof(IsSelected));
                OnItemSelected?.Invoke(this);
            }
        }

        public ARMatchItemViewModel ChildAdd(ARMatchItemModel model)
        {
            var child = new ARMatchItemViewModel(model);
            Children.Add(child);
            NotifyPropertyChanged(nameof(Name));
            return child;
        }

        /// <summary>This node or the first below it with the entry number ien; null when there is none.</summary>
        public ARMatchItemViewModel ChildFind(int ien)
        {
            return Model.IEN == ien ? this : Children.Select(c => c.ChildFind(ien)).FirstOrDefault(c => c != null);
        }

        /// <summary>The first node below this one whose name is text (any case); null when there is none.</summary>
        public ARMatchItemViewModel ChildFind(string text)
        {
            foreach (var child in Children)
            {
                if (string.Equals(child.Model.Name, text?.Trim(), StringComparison.OrdinalIgnoreCase))
                    return child;
                var found = child.ChildFind(text);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
