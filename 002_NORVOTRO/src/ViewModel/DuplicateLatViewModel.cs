/*
 * Shows a list of duplicate side records and reports the user's choice to the caller through
 * CloseCallback. Closing passes null and saving passes the selected record. Save stays disabled
 * until a record is selected.
 */
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace NORVOTRO.ViewModel
{
    public class DuplicateLatViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        private LatDupRecord _selectedLat;
        public LatDupRecord SelectedLat
        {
            get => _selectedLat;
            set
            {
                // Null assignments are ignored, so once a record is picked the selection can
                // change but never clear. Save therefore stays enabled after the first pick.
                if (value != null)
                {
                    _selectedLat = value;
                    NotifyPropertyChanged("SelectedLat");
                }
            }
        }
        public Action<LatDupRecord> CloseCallback { get; set; }

        private List<LatDupRecord> _latList;
        public List<LatDupRecord> LatList
        {
            get => _latList;
            set
            {
               
                _latList = value;
                NotifyPropertyChanged("LatList");
            }
        }

        public bool IsClosing { get; private set; }

        public ICommand CloseCommand => GetCommand("CloseCommand",
            _ =>
            {
                // IsClosing is set before the callback runs, so code reacting to the null result
                // can already see it.
                IsClosing = true;

                CloseCallback?.Invoke(null);
            },
            _ => true);

        public ICommand SaveCommand => GetCommand("SaveCommand",
            _ =>
            {
                CloseCallback?.Invoke(SelectedLat);
            },
            _ => SelectedLat != null);
    }
}
