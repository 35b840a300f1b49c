/*
 * Shows a modal, paged pick list for one kind of item and returns the user's choice.
 * ExecuteCommand wraps a data-fetch delegate in a retriever, a cache and a paged list view, then
 * builds the window and view model and blocks on ShowDialog. The view model's CloseCallback closes
 * the window and records any non-null choice. The static handlers are fetch delegates that each
 * pass a start key, direction and page size to one repository call. GetInputViewModel finds
 * matches by searching the loaded items first, then the cached list or the paging handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Linq;

using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Util;
using NORVOTRO.View.PickList;

namespace NORVOTRO.ViewModel.PickList
{
    public static class GetInputViewEventHandlers
    {
        /// <summary>
        /// Returns true only when the user saved a non-null item. On cancel, selectedItem is left
        /// untouched. For example, itemName "Provider" gives the title "Select a Provider".
        /// </summary>
        public static bool ExecuteCommand(Window owner, string itemName, PagedDataHandler.NeedDataHandler needDataHandler,
                                            int itemsPerPage, ref StringId selectedItem)
        {
            bool results = false;
            StringId returnedItem = null;
            
            // Data retriever class.
            var dataRetriever = new PagedDataHandler.StringIdDataRetriever(needDataHandler, false); // false = don't try for whole list.
            
            // Cache class.
            var cache = new PagedDataHandler.Cache(dataRetriever, itemsPerPage);

            // List view class.
            var pagedDataHandlerListView = new PagedDataHandler.PagedDataHandlerListView(cache, itemsPerPage);

            var getItemView = new GetInputView(owner, pagedDataHandlerListView);

            // The current choice's text becomes the initial search, so reopening the list
            // positions it on that item. A null choice gives "", which skips the initial search.
            var searchValue = selectedItem == null ? "" : selectedItem.Str;

            var viewModel = new GetInputViewModel("Select a " + itemName, pagedDataHandlerListView, searchValue)
            {
                CloseCallback = (mgr) =>
                {
                    // The window is closed for both outcomes. A null from CloseCommand leaves
                    // results false.
                    getItemView.Close();
                    
                    if (mgr != null)
                    {
                        returnedItem = mgr;
                        results = true;
                    }
                }
            };

            getItemView.DataContext = viewModel;
            getItemView.ShowDialog();

            // A ref parameter cannot be used inside a lambda, so the callback fills locals and the
            // copy into selectedItem happens here, after ShowDialog returns.
            if (results)
            {
                selectedItem = returnedItem;
            }

            return results;
        }

        public static List<StringId> ClinicalStopsDataHandler(object sender, PagedDataHandler.NeedDataEventArgs eventArgs)
        {
            // The direction value is cast to int for the repository call. The same pattern holds
            // in the four handlers below.
            return PickListRepos.GetClinicStops(eventArgs.StartFrom,
                                                   (int)eventArgs.Direction,
                                                   eventArgs.MaxRows);
        }

        public static List<StringId> HospitalLocationsDataHandler(object sender, PagedDataHandler.NeedDataEventArgs eventArgs)
        {
            return PickListRepos.GetHospitalLocations(eventArgs.StartFrom,
                                                (int)eventArgs.Direction,
                                                eventArgs.MaxRows);
        }
        
        public static List<StringId> ManagersDataHandler(object sender, PagedDataHandler.NeedDataEventArgs eventArgs)
        {
            return PickListRepos.GetManagers(eventArgs.StartFrom,
                                             (int)eventArgs.Direction,
                                             eventArgs.MaxRows);
        }

        public static List<StringId> ProvidersDataHandler(object sender, PagedDataHandler.NeedDataEventArgs eventArgs)
        {
            return PickListRepos.GetProviders(eventArgs.StartFrom,
                                                   (int)eventArgs.Direction,
                                                   eventArgs.MaxRows);
        }

        public static List<StringId> ProviderClassesDataHandler(object sender, PagedDataHandler.NeedDataEventArgs eventArgs)
        {
            return PickListRepos.GetProviderClasses(eventArgs.StartFrom,
                                                   (int)eventArgs.Direction,
                                                   eventArgs.MaxRows);
        }
    }

    //=========================================================================
    internal class GetInputViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {

        /// <summary>
        /// Built with the parameterless constructor, so it has no Items and no PagedDataHandler.
        /// Get returns this same object on every call.
        /// </summary>
        private static readonly GetInputViewModel Instance = new GetInputViewModel();

        #region Public Properties

        /// <summary>
        /// Interface method
        /// </summary>
        public Action<StringId> CloseCallback { get; set; }

        #endregion

        #region Member Variables

        //--------------------------------------------------------------------------------------
        private bool _searchFailed;

        //--------------------------------------------------------------------------------------
        private string _searchValue = "";

        private string _headerText;

        private ObservableCollection<StringId> _items;

        // Fields...
        private readonly TimerReturnOnDispatcher _searchDelayTimer = new TimerReturnOnDispatcher();
        private readonly TimeSpan _searchDelay = TimeSpan.FromSeconds(1);

        private StringId _selectedItem;
        #endregion

        #region Constructors

        //--------------------------------------------------------------------------------------
        public GetInputViewModel()
        {
        }

        /// <summary>
        /// The order matters here. Items must exist before it is handed to the paged handler, and
        /// InitializeItems loads the first page before the initial search reads Items.
        /// </summary>
        public GetInputViewModel(string header,
            PagedDataHandler.PagedDataHandlerListView pagedDataHandler, string searchValue)
{
    // Sets Title directly rather than through HeaderText, so HeaderText stays null.
    Title = header;
    Items = new ObservableCollection<StringId>();
    PagedDataHandler = pagedDataHandler;
    PagedDataHandler.Items = Items;
    PagedDataHandler.InitializeItems();

    if (!String.IsNullOrEmpty(searchValue))
    {
        // Search clears SearchValue when it resets SelectedItem. In the end the box shows either
        // the matched item's text or "", not this raw value.
        SearchValue = searchValue;
        Search(searchValue);
    }
}

    /// <summary>
    /// Implements the singleton pattern.
    /// </summary>
    /// <returns></returns>
    public static GetInputViewModel Get()
    {
        return Instance;
    }

     #endregion     

        #region Commands

        public ICommand SearchCommand
        {
            get
            {
                return GetCommand(
                    "SearchCommand", _ =>
                    {
                        // The wait cursor is shown for the length of the search and is restored
                        // when the using block disposes it.
                        using (new BusyCursor(Cursors.Wait))
                        {
                            Search(SearchValue);
                        }
                    },
                    canExecute: _ => true);
            }
        }

        #endregion // Commands

        #region Methods
        /// <summary>
        /// Matching ignores case. For example, with items "ALPHA" and "BETA", the search "be"
        /// matches BETA by prefix. The search "ET" finds no prefix match, then matches BETA by
        /// substring if the whole list is cached; otherwise the paged handler is asked. searchValue
        /// must not be null.
        /// </summary>
        public void Search(string searchValue)
        {
            // Clearing the selection also sets SearchValue to "" through the setter. The search
            // still works because the text was already passed in as an argument.
            SelectedItem = null;

            if (Items != null && Items.Count > 0)
            {
                SelectedItem = Items.FirstOrDefault(item => item.Str.ToUpper().StartsWith(searchValue.ToUpper()));
            }

            if (SelectedItem == null)
            {
                if (PagedDataHandler.EntireListCached)
                {
                    SelectedItem = Items.FirstOrDefault(item => item.Str.ToUpper().Contains(searchValue.ToUpper()));
                }
                else
                {
                    SelectedItem = PagedDataHandler.SearchForItem(searchValue.ToUpper());
                }
            }

            NotifyPropertyChanged("SelectedItem");
            // Drives the failed-search indicator: true whenever none of the lookups found a match.
            SearchFailed = SelectedItem == null;
        }

        //---------------------------------------------------------------------
        public ObservableCollection<StringId> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                // Loading a new list clears any earlier failed-search state.
                SearchFailed = false;
                NotifyPropertyChanged("Items");
            }
        }

        //---------------------------------------------------------------------
        public string HeaderText
        {
            get { return _headerText; }
            set
            {
                _headerText = value;
                NotifyPropertyChanged("HeaderText");
                // Keeps the window title in step with the header.
                Title = value;
            }
        }

        //---------------------------------------------------------------------
        public StringId SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                NotifyPropertyChanged("SelectedItem");
                // Picking an item copies its text into the search box, and clearing the selection
                // empties the box.
                SearchValue = _selectedItem == null ? "" : _selectedItem.Str;
            }
        }

        //---------------------------------------------------------------------
        public string SearchValue
        {
            get { return _searchValue; }
            set
            {
                _searchValue = value;
                NotifyPropertyChanged("SearchValue");
            }
        }

        //---------------------------------------------------------------------
        public bool SearchFailed
        {
            get { return _searchFailed; }
            set
            {
                _searchFailed = value;
                NotifyPropertyChanged("SearchFailed");
            }
        }

        //---------------------------------------------------------------------
        public string DataType { get; set; }

        //---------------------------------------------------------------------
        public PagedDataHandler.PagedDataHandlerListView PagedDataHandler { get; private set; }

        //---------------------------------------------------------------------
        public bool IsClosing { get; private set; }
        public ICommand CloseCommand
        {
            get
            {
                return GetCommand(
                    "CloseCommand", _ =>
                    {
                        IsClosing = true;
                        if (CloseCallback != null)
                        {
                            // Null tells ExecuteCommand that nothing was chosen, so it returns
                            // false.
                            CloseCallback(null);
                        }
                    },
                    canExecute: _ => true);
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                return GetCommand(
                    "SaveCommand", param =>
                    {
                        if (CloseCallback != null)
                        {
                            // canExecute below allows a save only when an item with non-empty text
                            // is selected.
                            CloseCallback(SelectedItem);
                        }                   
                    },
                    canExecute: _ => SelectedItem != null && !String.IsNullOrEmpty(SelectedItem.Str));
            }
        }
        #endregion // Methods

        #region Private

        //---------------------------------------------------------------------
        // Utilities...
        private void StartTimer()
        {
            // Restart the timer from the beginning so we don't kick off a search
            // against something that isn't done changing yet.
            _searchDelayTimer.Stop();
            _searchDelayTimer.Start(
                _searchDelay,
                DoSearch);
        }

        //---------------------------------------------------------------------
        private void DoSearch()
        {
            // An empty search clears the selection and reloads the first page instead of matching
            // everything.
            if (String.IsNullOrEmpty(_searchValue))
            {
                SelectedItem = null;
                PagedDataHandler.InitializeItems();
            }
            else
            {
                SelectedItem = Items.FirstOrDefault(item => item.Str.ToUpper().StartsWith(_searchValue.ToUpper()));

                if (SelectedItem == null)
                {
                    if (!PagedDataHandler.EntireListCached)
                    {
                        SelectedItem = PagedDataHandler.SearchForItem(_searchValue.ToUpper());
                    }
                    else
                    {
                        SelectedItem = Items.FirstOrDefault(item => item.Str.ToUpper().Contains(_searchValue.ToUpper()));
                    }
                }
            }

            NotifyPropertyChanged("SelectedItem");
        }

        #endregion Private
    }
}
