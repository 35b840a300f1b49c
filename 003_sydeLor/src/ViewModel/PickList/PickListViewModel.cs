/*
 * A single shared view model drives the pick-list selection window. Init loads the pick lists,
 * appends " *" to the first one's name and positions a name-sorted view on it. Choosing a list
 * through SelectedPickList reloads its items and disables any item whose SNOMED concept is already
 * among the patient's problems given to Init. Ticks go through SelectedPickListItem, which in
 * single-item mode clears the other ticks and sets a warning. Save hands the ticked items to
 * CloseCallback and Close hands it null, so the caller sets CloseCallback and calls Init before
 * showing the window.
 */
using ViewModelBase = CDACommon.ViewModel.BaseViewModel;
using sydeLor.Model;
using sydeLor.Service.ProblemSupport;
using sydeLor.ViewModel.Problems;
using sydeLor.Views.PickList;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using NORVOTRO.Model;

namespace sydeLor.ViewModel.PickList
{
    public class PickListViewModel : ViewModelBase, ICloseCommandProvider, ISaveCommandProvider
    {
        /// <summary>
        /// The static constructor builds this one instance and every Get call returns it. State
        /// from an earlier use (Problems, PickListItems, Warning) therefore stays until the next
        /// Init overwrites it.
        /// </summary>
        static readonly PickListViewModel Instance;
        ObservableCollection<PickListItemRecord> _pickListItems = new ObservableCollection<PickListItemRecord>();
        ObservableCollection<PickListRecord> _pickLists = new ObservableCollection<PickListRecord>();
        private string _displayedPickListItem;
        private PickListRecord _selectedPickList;
        private PickListItemRecord _selectedPickListItem;
        private string _warning;
        public Action<IEnumerable<PickListItemRecord>> CloseCallback { get; set; }
        static PickListViewModel()
        {
            Instance = new PickListViewModel();
        }
        public static PickListViewModel Get()
        {
            return Instance;
        }
        /// <summary>
        /// The LINQ ToList call throws ArgumentNullException when listproblems is null, so callers
        /// pass an empty sequence when the patient has no problems.
        /// </summary>
        public void Init(Window owner, string title, bool singlePLItem, IEnumerable<RpmsProblemRecord> listproblems)
        {
            Title = title;
            SinglePLItem = singlePLItem;
            Problems = listproblems.ToList();

            PickLists = PickListRepos.LoadPickLists();

            // The list at index 0 is treated as the facility list and is marked on the record
            // itself. Init throws an index error if LoadPickLists returns no lists.
            PickListRecord facilityPicklist = PickLists[0];
            facilityPicklist.PickListName += " *";

            SortedPickLists = CollectionViewSource.GetDefaultView(PickLists);
            SortedPickLists.SortDescriptions.Add(new SortDescription("PickListName", ListSortDirection.Ascending));
            SortedPickLists.MoveCurrentTo(facilityPicklist);
            // The facility list's position in the sorted view is stored as text. For example, if
            // "Facility *" sorts third by name, SelectedIndex becomes "2".
            SelectedIndex = SortedPickLists.CurrentPosition.ToString();

            // Clears any warning left behind by a previous use of the shared instance.
            Warning = "";
        }
        public string DisplayedPickListItem
        {
            get { return _displayedPickListItem; }
            set
            {
                _displayedPickListItem = value;
                NotifyPropertyChanged("DisplayedPickListItem");
            }
        }
        public ObservableCollection<PickListItemRecord> PickListItems
        {
            get { return _pickListItems; }
            set
            {
                _pickListItems = value;
                NotifyPropertyChanged("PickListItems");
            }
        }
        public List<RpmsProblemRecord> Problems { get; set; }
        public string SelectedIndex { get; set; }
        public PickListRecord SelectedPickList
        {
            get { return _selectedPickList; }
            set
            {
                // A null selection is ignored apart from the notification, so the previous list
                // and its items stay shown.
                if (value != null)
                {
                    _selectedPickList = value;

                    // A freshly loaded collection replaces the old one, which drops every tick
                    // from the previous list. DisableUsedProblems then marks the new items using
                    // the Problems captured in Init.
                    PickListItems = PickListRepos.LoadPickListItems(_selectedPickList.IEN); 
                    DisableUsedProblems(this.Problems);
                }

                NotifyPropertyChanged("SelectedPickList");
            }
        }
        public PickListItemRecord SelectedPickListItem
        {
            get { return _selectedPickListItem; }
            set
            {
                if (value != null)
                {
                    _selectedPickListItem = value;
                    // Example: items A and B are ticked and the user ticks C. The count is 3, so
                    // the warning is shown, then A and B are cleared and only C stays ticked.
                    // Items sharing C's SNOMEDConceptID are not cleared.
                    if (SinglePLItem)
                    {
                        int checksNumber = PickListItems.Count(p => p.IsSelected);

                        Warning = checksNumber <= 1 ? "" : "WARNING: Only one PickList Item may be selected.";

                        var unselectAll = PickListItems.Where(p => p.IsSelected && (p.SNOMEDConceptID != SelectedPickListItem.SNOMEDConceptID));
                        var pickListItemRecords = unselectAll as PickListItemRecord[] ?? unselectAll.ToArray();

                        if (pickListItemRecords.Any())
                        {
                            foreach (PickListItemRecord pl in pickListItemRecords)
                                pl.IsSelected = false;
                        }
                    }

                    DisplayedPickListItem = _selectedPickListItem.DisplayValue;
                }

                NotifyPropertyChanged("SelectedPickListItem");
            }
        }
        public bool SinglePLItem { get; set; }
        public ICollectionView SortedPickLists { get; set; }
        public string Warning
        {
            get { return _warning; }
            set
            {
                _warning = value;
                NotifyPropertyChanged("Warning");
            }
        }
        ObservableCollection<PickListRecord> PickLists
        {
            get { return _pickLists; }
            set { _pickLists = value; }
        }
        /// <summary>
        /// Clears every tick and sets CanUse to false for each item whose SNOMEDConceptID matches a
        /// given problem. With an empty problem list, every item becomes usable.
        /// </summary>
        public void DisableUsedProblems(List<RpmsProblemRecord> problems)
        {
            foreach (PickListItemRecord pl in PickListItems)
            {
                pl.IsSelected = false;
                pl.CanUse = problems.All(p => p.SNOMEDConceptID != pl.SNOMEDConceptID);
            }
        }
        public ICommand ManageQuickPickCommand => GetCommand(
            "ManageQuickPickCommand",
            _ =>
            {
                var quickpickview = new QuickPickManagerView();
                // The manager gets this same PickLists collection by reference, not a copy.
                var quickpickviewmodel = new QuickPickManagerViewModel(PickLists)
                {
                    Owner = quickpickview
                };
                quickpickview.DataContext = quickpickviewmodel;
                quickpickviewmodel.CloseCallback = pr => quickpickview.Close();
                quickpickview.ShowDialog(Owner);
            },
            _ => true);
        public ICommand CloseCommand => GetCommand("CloseCommand", _ =>
        {
            // Passing null lets the caller tell a cancel from a save.
            IsClosing = true;
            CloseCallback?.Invoke(null);
        });
        public bool IsClosing { get; private set; }
        public ICommand SaveCommand => GetCommand(
            "SaveCommand", 
            _ =>
            {
                // The Where query is lazy, so the callback sees IsSelected as it is when the
                // callback enumerates the query.
                IEnumerable<PickListItemRecord> selectedPickListItems = PickListItems.Where(p => p.IsSelected);
                CloseCallback?.Invoke(selectedPickListItems);
            },
            _ => PickListItems.Any(p => p.IsSelected), "SelectedPickListItem", "PickListItems"
            );
    }
}
