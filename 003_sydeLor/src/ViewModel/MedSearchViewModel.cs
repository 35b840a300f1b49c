/*
 * Backs a medication search dialog over one orderable list, chosen at construction by the isNonVa
 * flag. Typing restarts a one-second delay. DoSearch then finds where the text falls in the list,
 * loads up to 30 items from that position and selects the first. Closing is handed to
 * CloseCallback.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using sydeLor.Model.Medications;
using sydeLor.Service.Medications;
using sydeLor.Util;
using CDACommon.ViewModel;
using NORVOTRO.Model;

namespace sydeLor.ViewModel
{
    public class MedSearchViewModel : BaseViewModel, ICloseCommandProvider
    {
        private string _searchText;
        private readonly OrderableListInfo _listInfo;
        private TimerReturnOnDispatcher _searchDelayTimer;
        private StringId _selectedOrderableItem;
        private TimeSpan _searchDelay;
        #region ICloseCommandProvider implementation
        public Action CloseCallback { get; set; }
        #endregion

        #region Properties

        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                _searchText = value;
                NotifyPropertyChanged("SearchText");
                if (!string.IsNullOrEmpty(value))
                {
                    StartTimer();
                }
            }
        }

        public StringId SelectedOrderableItem
        {
            get
            {
                return _selectedOrderableItem;
            }
            set
            {
                _selectedOrderableItem = value;
                NotifyPropertyChanged("SelectedOrderableItem");
            }
        }

        public ObservableCollection<StringId> OrderableItems { get; private set; }

        #region Commands

        public ICommand CloseCommand
        {
            get
            {
                // Does nothing when no CloseCallback is set; always executable.
                return GetCommand("CloseCommand",
                                  _ =>
                                  {
                                      if (CloseCallback != null)
                                      {
                                          CloseCallback();
                                      }
                                  },
                                  _ => true);
            }
        }

        #endregion

        #endregion

        public MedSearchViewModel(string search, bool isNonVa)
        {
            // Sets the field directly so the constructor starts no timer; any initial search runs
            // at once below instead.
            _searchText = search;

            OrderableItems = new ObservableCollection<StringId>();
            // Fetched once; every later search uses this list's IEN and count.
            _listInfo = MedsRpcCalls.GetOrderableListInfo(isNonVa);
            _searchDelayTimer = new TimerReturnOnDispatcher();
            // 10,000,000 ticks of 100 ns make one second.
            _searchDelay = new TimeSpan(10000000);
            if (!string.IsNullOrEmpty(search)) DoSearch();
        }
        #region Private Methods

        private void StartTimer()
        {
            // Stopping first means each keystroke resets the wait, so only a full second's pause
            // triggers a search.
            _searchDelayTimer.Stop();
            _searchDelayTimer.Start(_searchDelay, DoSearch);
        }

        private void DoSearch()
        {
            int positionOfOrderable = MedsRpcCalls.GetIndexOfOrderable(_listInfo.ListIen, SearchText);
            // A position of zero or less loads nothing.
            if (positionOfOrderable > 0)
            {
                var eoi = _listInfo.Count;
                // The end is the position plus 30 or the list count, whichever is smaller, e.g.
                // position 120 in a 500-item list gives 150 and position 490 gives 500.
                if (positionOfOrderable + 30 < eoi) eoi = positionOfOrderable + 30;

                var tmpOrderableList = MedsRpcCalls.GetSubsetOfOrderable(_listInfo.ListIen, positionOfOrderable, eoi);
                OrderableItems.Clear();

                if (tmpOrderableList.Count > 0)
                {
                    SelectedOrderableItem = tmpOrderableList[0];
                }

                foreach (var orderable in tmpOrderableList)
                {
                    OrderableItems.Add(orderable);
                }
            }
        }
        #endregion

    }
}
