/*
 * Drives the pick-list selection screen: it loads the pick lists for the encounter location and
 * user, loads the chosen list's items, and returns the items the user ticks. Init must run first:
 * it checks security keys, stores the patient's problems and selects the first list. Selecting an
 * item enforces the single-item or synonym rules and asks before reusing a concept already on the
 * problem list. One shared instance serves every use.
 */
using System.ComponentModel;
using CDACommon.VueCentric;

namespace NORVOTRO.ViewModel.PickList
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing.Printing;
    using System.Linq;
    using Base;
    using NORVOTRO.Services.ProgressiveLoad;
    using NORVOTRO.Util;
    using NORVOTRO.View.PickList;
    using Interface.ViewModel;
    using Model;
    using Model.Repository;
    using System.Windows.Data;
    using System.Windows.Input;
    using NORVOTRO.Model;

    public class PickListViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        /// <summary>
        /// Created once by the static constructor and returned by Get, so Problems and the
        /// selection carry over between uses until Init runs again.
        /// </summary>
        static readonly PickListViewModel Instance;
        private ObservableCollection<ItemRecord> _pickListItems = new ObservableCollection<ItemRecord>();

        public static bool CanManagePickList { get; set; }

        /// <summary>
        /// When true, selecting an item unticks every other ticked item with a different concept
        /// ID. When false, several items may be ticked, but not two synonyms.
        /// </summary>
        public bool SinglePLItem { get; set; }
        public bool NotSinglePLItem
        {
            get
            {
                return !SinglePLItem;
            }
        }

        public ObservableCollection<ProblemRecord> Problems { get; set; }

        public Action<List<ItemRecord>> CloseCallback { get; set; }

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
            set { _itemsCount = value; NotifyPropertyChanged("ItemsCount"); }
        }

        static PickListViewModel()
        {
            Instance = new PickListViewModel();
        }

        public static PickListViewModel Get()
        {
            return Instance;
        }

        private bool _showAll;
        public bool ShowAll
        {
            get { return _showAll; }
            set
            {
                _showAll = value;
                // Reloads the lists with the new flag; the selected list and its items are left as
                // they were.
                PickLists = PickListRepos.LoadPickLists(Context.Encounter.Location, Context.User.Handle, 0, _showAll, 0);
            }
        }

        public void Init(string title, bool singlePLItem, ObservableCollection<ProblemRecord> listproblems)
        {
            // Also sets PickListRepos.HasCACKey, which ManageQuickPickCommand reads. A non-empty
            // message is shown and the screen still opens, but without managing or saving.
            string sMsg = InitSecurity("BGO DISABLE POV EDITING", "BGOZ VPOV EDIT");
            if (sMsg != "") ShowMessage(sMsg, "Security Check"); 
            Warning = "";
            Title = title;
            SinglePLItem = singlePLItem;
            // Must be stored before the list is selected below, because the SelectedPickList
            // setter uses it to flag items in use.
            Problems = listproblems;
            using (new BusyCursor(Cursors.Wait))
            {
                PickLists = PickListRepos.LoadPickLists(Context.Encounter.Location, Context.User.Handle,0,ShowAll,0);
            }
            try
            {
                if (PickLists != null)
                {                  
                    // Goes through the SelectedPickList setter, which loads the first list's
                    // items. An empty collection yields null, which that setter ignores.
                    SelectedPickList = PickLists.FirstOrDefault();
                }
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
            CanManagePickList = sMsg == "";
        }

        public ObservableCollection<ItemRecord> PickListItems
        {
            get { return _pickListItems; }
            set
            {
                _pickListItems = value;
                ItemsCount = _pickListItems.Count;
                NotifyPropertyChanged("PickListItems");
            }
        }

        PickListRecord _selectedPickList;
        public PickListRecord SelectedPickList
        {
            get { return _selectedPickList; }
            set
            {
                // Null is ignored, so clearing the selection in the view keeps the current list
                // and its items.
                if (value == null)
                    return;
                _selectedPickList = value;
                using (new BusyCursor(Cursors.Wait))
                {
                    PickListItems = PickListRepos.LoadPickListItems(_selectedPickList.Record.SIEN);
                    // The new collection gets a new default view, grouped by each item's Group
                    // property.
                    PickListSortedView = CollectionViewSource.GetDefaultView(PickListItems);
                    PickListSortedView.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
                    FlagInUseProblems(Problems);
                    NotifyPropertyChanged("SelectedPickList");
                }
            }
        }

        /// <summary>
        /// Clears every tick and marks an item in use only when a problem matches both its concept
        /// ID and its description ID. A synonym with another description is handled when the item
        /// is selected.
        /// </summary>
        private void FlagInUseProblems(ObservableCollection<ProblemRecord> problems)
        {
            foreach (var pl in PickListItems)
            {
                pl.IsSelected = false;
                var safepl = pl;
                pl.InUse = problems.Any(p => p.SNOMEDConceptID == safepl.SNOMEDConceptID && p.SNOMEDDescID == safepl.SNOMEDDescID);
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

        ItemRecord _selectedItem;
        public ItemRecord SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // The checks below read each item's IsSelected as it stands when this setter runs.
                if (value == null)
                    return;

                _selectedItem = value;


                if (SinglePLItem)
                {
                    // Example: with A and B ticked and C just ticked, the count is 3, so the
                    // warning shows and A and B are unticked unless they share C's concept ID.
                    var plcnt = PickListItems.Count(p => p.IsSelected);
                    Warning = (plcnt > 1) ? "WARNING: Only one PickList Item may be selected." : "";
                    var plunselect = PickListItems.Where(p => p.IsSelected && p.SNOMEDConceptID != _selectedItem.SNOMEDConceptID);
                    var enumerable = plunselect as ItemRecord[] ?? plunselect.ToArray();
                    if (enumerable.Any())
                    {
                        foreach (var item in enumerable)
                            item.IsSelected = false;
                    }
                }
                else
                {
                    // Two ticked items with the current item's concept ID are synonyms; the
                    // message names the first and last of them, and the current item is unticked.
                    var plselected = PickListItems.Where(p => p.IsSelected && p.SNOMEDConceptID == _selectedItem.SNOMEDConceptID).ToList();
                    if (plselected.Count > 1)
                    {

                        // these items are Synonyms, thus only one may be selected
                        var item1 = plselected.FirstOrDefault();
                        var item2 = plselected.Last();
                        if (item1 != null) ShowMessage("The selected items (" + item1.SNOMEDDesc + " and " + item2.SNOMEDDesc + ") are Synonyms and only one may be selected.", "Concept ID match for selected items");
                        _selectedItem.IsSelected = false;
                    }
                }

                // search if any problem list item already exists with the selected concept ID but different description ID
                var matchedproblem = Problems.FirstOrDefault(p => p.SNOMEDConceptID == _selectedItem.SNOMEDConceptID && p.SNOMEDDescID != _selectedItem.SNOMEDDescID);
                if (matchedproblem != null)
                {
                    // Stub problems are loaded in full first, so the prompt can show their
                    // description and provider text.
                    if (matchedproblem.IsStub)
                    {
                        var problemVm = new ProblemViewModel(null) { Problem = matchedproblem };
                        ProgressiveLoadService.LoadFullData(new[] { problemVm });
                        matchedproblem = problemVm.Problem;
                    }
                    string errmsg;
                    var doit = ConfirmMessage("Concept ID match found in Problem List", matchedproblem.SNOMEDDesc + " - already exists in the Problem List with description - " + (matchedproblem.ProviderText == "" ? matchedproblem.SNOMEDDesc : matchedproblem.ProviderText), "Do you want to change the problem description to - " + _selectedItem.SNOMEDDesc + " ?", out errmsg);
                    // Yes marks the item in use; no unticks it.
                    if(doit)
                        _selectedItem.InUse = true;
                     else
                        _selectedItem.IsSelected = false;
                }

            }
        }
        /// <summary>
        /// Sends the key names to BGOUTL CHKSEC and reads the reply: before the ^ come |-separated
        /// provider, BGOZ CAC, view-only and function-key flags, and after it the disable flag and
        /// user class separated by ~. Checks run in order, and the first one that fails returns its
        /// message. An empty string means editing is allowed.
        /// </summary>
        public string InitSecurity(string sDisableParam = "", string sFunctionKey = "") // "BGO DISABLE POV EDITING", "BGOZ VPOV EDIT"
        {
            var sParams = "PROVIDER|BGOZ CAC|BGOZ VIEW ONLY|" + sFunctionKey + "^" + sDisableParam;
            sParams = RpcClient.CallString("BGOUTL CHKSEC", sParams);
            var bKeys = sParams.Piece("^", 1); var bDisable = sParams.Piece("^", 2);
            var bProvider = bKeys.Piece("|", 1) == "1";
            PickListRepos.HasCACKey = (bKeys.Piece("|", 2) == "1");
            var bViewOnly = bKeys.Piece("|", 3) == "1";
            // An empty function key counts as not held, so the PROVIDER key alone decides.
            var bLock = (bKeys.Piece("|", 4) == "1") & (sFunctionKey != "");
            var bDisabled = bDisable.Piece("~", 1) == "1"; var sClass = bDisable.Piece("~", 2);
            const string sSuffix = ", thus you cannot make modifications.";
            if (bViewOnly) return "You have the 'BGOZ VIEW ONLY' security key" + sSuffix;
            if (!bProvider && !bLock) { if (sFunctionKey == "") return "You do not have the 'PROVIDER' key" + sSuffix; else return "You do not have either the 'PROVIDER' or the '" + sFunctionKey + "' security keys" + sSuffix; }
            if (bDisabled) return "You have been assigned the '" + sDisableParam + "' parameter" + sSuffix;
            if (sClass != "") return "You are a member of the user class '" + sClass + "' which has been assigned the '" + sDisableParam + "' parameter" + sSuffix;
            return "";
        }

        public ICommand ManageQuickPickCommand
        {
            get { return GetCommand("ManageQuickPickCommand", _ =>
            {
                // With the CAC flag, all pick lists are loaded; otherwise only the user's. They go
                // to the manager only; this screen's lists and selection stay as they are.
                var pickLists = PickListRepos.HasCACKey ? PickListRepos.LoadPickLists(0, 0, 0, PickListRepos.HasCACKey, 0) : PickListRepos.LoadPickLists(Context.User.Handle);
                var selectedPickList = _selectedPickList;
                bool bFound = false;
                if (pickLists != null)
                {
                    // Keeps the current list if the new set has one with the same Str, else takes
                    // the first.
                    bFound = selectedPickList != null && pickLists.Any(pl => pl.Record.Str == selectedPickList.Record.Str);
                    if (!bFound && pickLists.Count > 0) selectedPickList = pickLists[0];
                }
                var context = new QuickPickManagerViewModel { PickLists = pickLists, SelectedPickList = selectedPickList };
                var dlg = new QuickPickManagerView { Context = context };
                // After the manager returns a list, the lists are reloaded and that list is
                // reselected by SIEN, or the first list if it is gone. Setting SelectedPickList
                // reloads the items. A null result changes nothing.
                context.CloseCallback = pr =>
                {
                    dlg.Close();          
                    bFound = false;
                    if (pr != null)
                    {
                        using (new BusyCursor(Cursors.Wait))
                        {
                            PickLists = PickListRepos.LoadPickLists(Context.Encounter.Location, Context.User.Handle
                                   , 0, ShowAll, 0, true);
                        }
                        foreach (PickListRecord plr in PickLists)
                            if (plr.Record.SIEN == pr.Record.SIEN)
                            {
                                SelectedPickList = plr;
                                bFound = true;
                                break;
                            }
                        if (!bFound && PickLists.Count > 0) SelectedPickList = PickLists[0];
                    } 
                };
                dlg.ShowDialog();
            }, __ => CanManagePickList); }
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

        public bool IsClosing { get; private set; }
        public ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand",
                        param =>
                        {
                            IsClosing = true;
                            if (CloseCallback != null)
                            {
                                CloseCallback(null);
                            }
                        }, param => true);
            }
        }
        public ICommand SaveCommand
        {
            get
            {
                return GetCommand("SaveCommand",
                        param =>
                        {
                            if (CloseCallback != null)
                            {
                                var res = PickListItems.Where(pl => pl.IsSelected).ToList();
                                CloseCallback(res);
                            }
                        }, param => CanEnableSave);
            }
        }

        public ICommand SaveAsPOVCommand
        {
            get
            {
                // Enabled only when the selected list allows use as a visit diagnosis and the
                // normal save rule holds.
                return GetCommand("SaveAsPOVCommand",
                        param =>
                        {
                            if (CloseCallback != null)
                            {
                                var res = PickListItems.Where(pl => pl.IsSelected).ToList();
                                // Marks each returned item to be saved as a visit diagnosis.
                                foreach (var rc in res) rc.SetToPOV = true;
                                CloseCallback(res);
                            }
                        }, param => SelectedPickList != null && SelectedPickList.CanUseAsPOV && CanEnableSave);
            }
        }

        /// <summary>
        /// True when Init's security check passed, at least one item is ticked and every ticked
        /// item either needs no laterality or has a laterality concept ID. For example, ticking an
        /// item that requires laterality keeps save disabled until its LateralityInfo has a
        /// concept ID.
        /// </summary>
        private bool CanEnableSave
        {
            get
            {
                if (PickListItems == null || !CanManagePickList)
                    return false;
                var res = PickListItems.Where(pl => pl.IsSelected);
                var itemRecords = res as ItemRecord[] ?? res.ToArray();
                return itemRecords.Any() && itemRecords.All(item => !item.RequireLaterality || item.LateralityInfo.SNOMEDConceptID.Length != 0);
            }
        }
    }
}
