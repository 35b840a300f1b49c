/*
 * Gives a row a collapsible detail area and a lazily built map of detail labels to text. Derived
 * classes supply the map through GetRowDetailMap and call _raiseDetailTextChanged when the
 * underlying data changes, which discards the cached map so that the next read rebuilds it.
 */
#region

using System;
using System.Collections.Generic;

using ViewModelBase = CDACommon.ViewModel.BaseViewModel;
#endregion

namespace sydeLor.ViewModel
{
    public abstract class DetailViewModel : ViewModelBase
    {
        private bool _detailsVisible;
        private Dictionary<string, string> _rowDetailMap;

        public event EventHandler DetailTextChanged;



        public bool DetailsVisible
        {
            get { return _detailsVisible; }
            set
            {
                _detailsVisible = value;
                this.NotifyPropertyChanged(nameof(this.DetailsVisible));
            }
        }

        /// <summary>
        /// The map is built on first access and then reused until _raiseDetailTextChanged clears
        /// the cached field.
        /// </summary>
        public Dictionary<string, string> RowDetailMap => this._rowDetailMap ?? (this._rowDetailMap = this.GetRowDetailMap());

        public System.Windows.Input.ICommand ToggleVisibilityCommand => this.GetCommand(
            nameof(this.ToggleVisibilityCommand),
            x => this.DetailsVisible = !this.DetailsVisible,
            x => true);



        protected abstract Dictionary<string, string> GetRowDetailMap();



        protected void _raiseDetailTextChanged()
        {
            // The cache is cleared before the event fires, so handlers that read RowDetailMap get
            // a freshly built map.
            this._rowDetailMap = null;
            this.DetailTextChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
