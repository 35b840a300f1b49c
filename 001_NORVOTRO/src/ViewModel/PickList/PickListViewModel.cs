/*
 * Drives a pick-list selection dialog. Init runs a security check, loads the pick lists for the
 * encounter location and provider, and selects the first one. Selecting a list loads its items and
 * flags those already in the problem list. As the user ticks items, the SelectedItem setter
 * applies single-selection or synonym rules and asks about concept matches in the problem list.
 * Save, SaveAsPOV and Close pass the chosen items, or null, to CloseCallback, which the owner must
 * set first. CanManagePickList is static, so the last Init result is shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Util;
using System.Windows.Input;
using System.Windows.Threading;
using NORVOTRO.View.PickList;
using CSS_Patient;
using CSS_Encounter;
using MSC.VC.Common;
using CSS_User;

namespace NORVOTRO.ViewModel.PickList
{
    public class PickListViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        /// <summary>
        /// Shared instance returned by Get. The public constructor still allows separate instances,
        /// which share only the static CanManagePickList.
        /// </summary>
        private static readonly PickListViewModel Instance = new PickListViewModel();

        public PickListViewModel()
        {
        }

        /// <summary>
        /// Static, so it is set by whichever instance last ran Init. It gates
        /// ManageQuickPickCommand and, through CanEnableSave, both save commands.
        /// </summary>
        public static bool CanManagePickList { get; set; }
        /// <summary>
        /// Set by the owner. It receives the ticked items on save, or null on close. Without it,
        /// Save and SaveAsPOV do nothing, and Close only sets IsClosing.
        /// </summary>
        public Action<List<ItemRecord>> CloseCallback { get; set; }

        /// <summary>
        /// Built fresh on every read, so each LocationIEN lookup uses a new NewEncounter object.
        /// </summary>
        private NewEncounter Encounter
        {
            get { return new NewEncounter(); }
        }

        /// <summary>
        /// Looked up through VCInit on every read. Its Handle is passed when loading pick lists.
        /// </summary>
        private ICSS_User Provider
        {
            get { return VCInit.VCUser(); }
        }

        public static PickListViewModel Get()
        {
            return Instance;
        }

        /// <summary>
        /// Problems is assigned before SelectedPickList, because selecting a list flags its items
        /// against Problems.
        /// </summary>
        public void Init(string title, bool singlePLItem, ObservableCollection<ProblemRecord> listproblems)
        {
            string msg;
            // A non-empty message from the security check is shown to the user. Init still goes
            // on and loads the pick lists, but managing and saving stay off. InitSecurity also sets
            // PickListRepos.HasCACKey, which ManageQuickPickCommand reads later.
            msg = InitSecurity("BGO DISABLE POV EDITING", "BGOZ VPOV EDIT");
            if (msg != "")
                ShowMessage(msg, "Security Check");


            // Clears any warning still held from an earlier use of the shared instance.
            Warning = "";
            Title = title;
            SinglePLItem = singlePLItem;
            Problems = listproblems;
         
            using (var cursor = new BusyCursor(Cursors.Wait))
            {
                // Uses the ShowAll value already held. Here the last argument is false, while the
                // reload after managing quick picks passes true.
                PickLists = PickListRepos.LoadPickLists(Encounter.LocationIEN, Provider.Handle, 0, ShowAll, 0, false);
            }

            try
            {
                if (PickLists != null)
                {
                    // Goes through the SelectedPickList setter, which loads the first list's
                    // items. An empty collection yields null, which the setter ignores, so the old
                    // selection stays.
                    SelectedPickList = PickLists.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }

            // Set at the end, so the commands see the result of the security check only after
            // loading.
            CanManagePickList = msg == "";
        }

        public bool SinglePLItem { get; set; }

        public bool NotSinglePLItem
        {
            get { return !SinglePLItem; }
        }

        public ObservableCollection<ProblemRecord> Problems { get; set; }

        private ObservableCollection<PickListRecord> _pickLists;

        public ObservableCollection<PickListRecord> PickLists
        {
            get { return _pickLists; }
            set
            {
                _pickLists = value;
                NotifyPropertyChanged("PickLists");
            }
        }

        private int _itemsCount;

        public int ItemsCount
        {
            get { return _itemsCount; }
            set
            {
                _itemsCount = value;
                NotifyPropertyChanged("ItemsCount");
            }
        }

        private ObservableCollection<ItemRecord> _pickListItems = new ObservableCollection<ItemRecord>();

        private bool _showAll;

        /// <summary>
        /// Setting ShowAll reloads PickLists at once but does not reselect, so SelectedPickList and
        /// its items stay as they were.
        /// </summary>
        public bool ShowAll
        {
            get { return _showAll; }
            set
            {
                _showAll = value;

                PickLists = PickListRepos.LoadPickLists(Encounter.LocationIEN, Provider.Handle, 0, _showAll, 0, false);

            }
        }

        public ObservableCollection<ItemRecord> PickListItems
        {
            get { return _pickListItems; }
            set
            {
                _pickListItems = value;
                // Only replacing the collection updates ItemsCount. Adding or removing items
                // within the same collection does not.
                ItemsCount = _pickListItems.Count;
                NotifyPropertyChanged("PickListItems");
            }
        }

        private PickListRecord _selectedPickList;

        public PickListRecord SelectedPickList
        {
            get { return _selectedPickList; }
            set
            {
                // Null is ignored, so clearing the binding keeps the current list and its items.
                if (value != null)
                {
                    _selectedPickList = value;

                    using (var cursor = new BusyCursor(Cursors.Wait))
                    {
                        // Items load by the list's SIEN, are grouped by Group in the default view,
                        // and are then flagged against Problems. Problems must not be null at this
                        // point, since FlagInUseProblems calls Any on it.
                        PickListItems = PickListRepos.LoadPickListItems(_selectedPickList.Record.SIEN);
                        PickListSortedView = CollectionViewSource.GetDefaultView(PickListItems);
                        PickListSortedView.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
                        FlagInUseProblems(Problems);
                        NotifyPropertyChanged("SelectedPickList");
                    }

                }
            }
        }

        ICollectionView _pickListSortedView;

        public ICollectionView PickListSortedView
        {
            get { return _pickListSortedView; }
            set
            {
                _pickListSortedView = value;
                NotifyPropertyChanged("PickListSortedView");
            }
        }

        private ItemRecord _selectedItem;

        public ItemRecord SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (value != null)
                {
                    _selectedItem = value;
                    if (SinglePLItem) // If Encounter.PickListItems limited to 1 item in form setup
                    {
                        // Example: A and B are ticked and the user picks B. The count is 2, so
                        // Warning is set, and A is unticked because its concept ID differs. Items
                        // sharing B's concept ID stay ticked.
                        var _cnt = PickListItems.Count(p => p.IsSelected);
                        Warning = _cnt <= 1 ? "" : "WARNING: Only one PickList Item may be selected.";
                        var selectedItem = PickListItems.Where(p => p.IsSelected && p.SNOMEDConceptID != _selectedItem.SNOMEDConceptID);
                        // The query is materialized before IsSelected changes in the loop, so the
                        // Where filter is not re-run while the flags change.
                        var itemRecords = selectedItem as ItemRecord[] ?? selectedItem.ToArray();
                        if (itemRecords.Any())
                            foreach (var pi in itemRecords)
                                pi.IsSelected = false;
                    }
                    else // check if selected item has same concept id as any currently selected item
                    {
                        // Example: two ticked items share the new item's concept ID, the new one
                        // included. The count is 2, so the message names the first and last match,
                        // and the new item is unticked.
                        var concepts = PickListItems.Where(p => p.IsSelected && p.SNOMEDConceptID == _selectedItem.SNOMEDConceptID).ToList();
                        if (concepts.Count > 1)
                        {
                            var first = concepts.FirstOrDefault();
                            var last = concepts.Last();
                            if (first != null)
                                BaseViewModel.ShowMessage("The selected items (" + first.SNOMEDDesc + " and " + last.SNOMEDDesc + ") " +
                                    "are Synonyms and only one may be selected.", "Concept ID match for selected items");
                            _selectedItem.IsSelected = false;
                        }
                    }

                    // check if problem list already contains the selected item
                    var problem = Problems.FirstOrDefault(p => p.SNOMEDConceptID == _selectedItem.SNOMEDConceptID && p.SNOMEDDescID != _selectedItem.SNOMEDDescID);

                    if (problem != null)
                    {
                        string s;
                        // Confirming marks the item InUse, and declining unticks it. The message
                        // shows the problem's ProviderText when it is not empty, otherwise its
                        // SNOMEDDesc.
                        if (BaseViewModel.ConfirmMessage("Concept ID match found in Problem List",
                                                         problem.SNOMEDDesc +
                                                         " - already exists in the Problem List with description - " +
                                                         (problem.ProviderText == ""
                                                              ? problem.SNOMEDDesc
                                                              : problem.ProviderText),
                                                         "Do you want to change the problem description to - " +
                                                         _selectedItem.SNOMEDDesc + " ?", out s, false))
                            _selectedItem.InUse = true;
                        else
                            _selectedItem.IsSelected = false;
                    }

                }
            }
        }

        private string _warning;

        public string Warning
        {
            get { return _warning; }
            set
            {
                _warning = value;
                NotifyPropertyChanged("Warning");
            }
        }

        // in the picklist, flag each item that also exists in the Problem List
        private void FlagInUseProblems(ObservableCollection<ProblemRecord> problems)
        {
            // Every tick is reset. InUse is set only when both the concept ID and the description
            // ID match a problem, so the same concept under another description does not count.
            foreach (var pl in PickListItems)
            {
                pl.IsSelected = false;
                // Local copy for the lambda to capture in place of the loop variable.
                var safepl = pl;
                pl.InUse = problems.Any(p => p.SNOMEDConceptID == safepl.SNOMEDConceptID
                && p.SNOMEDDescID == safepl.SNOMEDDescID);
            }
        }

        /// <summary>
        /// Sends one RPC with the keys joined by "|" and the parameter after "^". Field 1 of the
        /// reply holds one "1"/"0" flag per key in the same order. Field 2 holds the parameter flag
        /// and the user class, separated by "~".
        /// </summary>
        public string InitSecurity(string sDisableParam = "", string sFunctionKey = "")
        {
            string sKeys;
            bool SecKeyFound, bViewOnlyMenu, bKeyApproved, iParamAssigned;
            string sSecurityCheck, xx1, uClass, sVals, strReply;

            // sFunctionKey is the Security Key passed in by the Parent View Model

            sKeys = "PROVIDER|BGOZ CAC|BGOZ VIEW ONLY|" + sFunctionKey + "^" + sDisableParam;
            strReply = VCInit.CallRPCStr("BGOUTL CHKSEC", sKeys);

            sSecurityCheck = strReply.Piece("^", 1);
            xx1 = strReply.Piece("^", 2);

            SecKeyFound = sSecurityCheck.Piece("|", 1) == "1";
            PickListRepos.HasCACKey = sSecurityCheck.Piece("|", 2) == "1";
            bViewOnlyMenu = sSecurityCheck.Piece("|", 3) == "1";
            // An empty sFunctionKey counts as not approved, so only the PROVIDER key then decides the
            // key check.
            bKeyApproved = (sSecurityCheck.Piece("|", 4) == "1") & sFunctionKey != "";

            iParamAssigned = xx1.Piece("~", 1) == "1";
            uClass = xx1.Piece("~", 2);

            // Checks run in order and the first hit picks the message: view-only key, then missing
            // keys, then the directly assigned parameter, then user class. Example: a user holding
            // neither key who also has the parameter gets only the missing-keys message.
            if (bViewOnlyMenu)
                sVals = "You have the 'BGOZ VIEW ONLY' security key";
            else if (!SecKeyFound && !bKeyApproved)
                sVals = sFunctionKey == "" ? "You do not have the 'PROVIDER' key" : "You do not have either the 'PROVIDER' or the '" + sFunctionKey + "' security keys";
            else if (iParamAssigned)
                sVals = "You have been assigned the '" + sDisableParam + "' parameter";
            else if (uClass != "")
                sVals = "You are a member of the user class '" + uClass + "' which has been assigned the '" + sDisableParam + "' parameter";
            else
                return "";

            // Every blocking case gets the same suffix. An empty return means nothing blocks
            // editing.
            return sVals + ", thus you cannot make modifications.";
        }

        public ICommand ManageQuickPickCommand
        {
            get
            {
                return GetCommand(
                    "ManageQuickPickCommand",
                    (_) =>
                    {
                        // With the CAC key, lists load with zero location and provider and the
                        // show-all flag set. Otherwise only the provider's handle is passed.
                        var pickLists = PickListRepos.HasCACKey
                                        ? PickListRepos.LoadPickLists(0, 0, 0, PickListRepos.HasCACKey, 0, false)
                                        : PickListRepos.LoadPickLists(Provider.Handle);
                        var selectedPickList = _selectedPickList;

                        if (pickLists != null)
                        {
                            // Keeps the current list if one with the same Record.Str is in the new
                            // set, otherwise falls back to the first. The current object itself is
                            // passed on, not its match from the new set.
                            var bFound = selectedPickList != null && pickLists.Any(pl => pl.Record.Str == selectedPickList.Record.Str);
                            if (!bFound && pickLists.Count > 0) selectedPickList = pickLists[0];
                        }

                        var vm = new QuickPickManagerViewModel
                                     {
                                         PickLists = pickLists,
                                         SelectedPickList = selectedPickList
                                     };

                        var dlg = new QuickPickManagerView { Context = vm };

                        // Runs when the manager closes. A null result leaves this dialog's lists
                        // untouched. Otherwise the lists reload, and the returned list is
                        // reselected by SIEN, or the first list is used if it is gone.
                        vm.CloseCallback = (pr) =>
                        {
                            dlg.Close();

                            bool foundRow = false;
                            if (pr != null)
                            {
                                using (var cursor = new BusyCursor(Cursors.Wait))
                                {
                                    PickLists = PickListRepos.LoadPickLists(Encounter.LocationIEN, Provider.Handle, 0, ShowAll, 0, true);
                                }

                                foreach (var p in PickLists)
                                {
                                    if (p.Record.SIEN == pr.Record.SIEN)
                                    {
                                        SelectedPickList = p;
                                        foundRow = true;
                                        break;
                                    }
                                }
                                if (!foundRow && PickLists.Count > 0)
                                    SelectedPickList = PickLists[0];
                            }
                        };

                        // Modal, so execution waits here until the manager dialog closes.
                        dlg.ShowDialog();
                    },
                    (_) => CanManagePickList
                );
            }
        }

        public bool IsClosing { get; private set; }

        public ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand", (_) =>
                {
                    // Set before the callback runs, so the owner can read it inside the callback.
                    IsClosing = true;
                    if (CloseCallback != null)
                        CloseCallback(null);
                }, (_) => true);
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                return GetCommand("SaveCommand", (cp) =>
                {
                    if (CloseCallback != null)
                    {
                        // Only ticked items are returned. ToList copies them, so later ticks don't
                        // change the list the owner got.
                        var selectedItems = PickListItems.Where(p => p.IsSelected).ToList();
                        CloseCallback(selectedItems);
                    }
                }, (_) => CanEnableSave);
            }
        }

        public ICommand SaveAsPOVCommand
        {
            get
            {
                // Also requires a selected list that allows POV use, on top of the normal save
                // rules.
                return GetCommand("SaveAsPOVCommand", (cp) =>
                {
                    if (CloseCallback != null)
                    {
                        var selectedItems = PickListItems.Where(p => p.IsSelected).ToList();
                        foreach (var item in selectedItems)
                        {
                            // Marks each returned item for POV use before handing them over. The
                            // flag stays set on those item objects.
                            item.SetToPOV = true;
                        }
                        CloseCallback(selectedItems);

                    }
                }, (_) => SelectedPickList != null && SelectedPickList.CanUseAsPOV && CanEnableSave);
            }
        }

        private bool CanEnableSave
        {
            get
            {
                // An empty selection, or a user without the rights, disables saving.
                if (PickListItems == null || !CanManagePickList)
                {
                    return false;
                }

                var currentItems = PickListItems.Where(pl => pl.IsSelected);
                var pickListItemRecords = currentItems as ItemRecord[] ?? currentItems.ToArray();
                if (pickListItemRecords.Any())
                {
                    // Every ticked item that requires laterality must carry a non-empty laterality
                    // concept ID. Example: two ticked items, one needing laterality with an empty
                    // ID, keep Save disabled.
                    return pickListItemRecords.All(item => !item.RequireLaterality || item.LateralityInfo.SNOMEDConceptID.Length != 0);
                }

                return false;
            }
        }




    }
}
