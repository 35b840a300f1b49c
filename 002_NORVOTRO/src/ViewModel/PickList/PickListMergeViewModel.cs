/*
 * Lets the user pick a source and a target pick list for a merge and hands the pair back through
 * CloseCallback. The host fills FromPickLists and ToPickLists and sets CloseCallback before the
 * screen is shown. The two selected properties drive the save rule. The callback is the only
 * output: it is called with both lists on save, or with two nulls on close.
 */
namespace NORVOTRO.ViewModel.PickList
{
    using System;
    using System.Collections.ObjectModel;
    using System.Drawing.Printing;
    using Base;
    using Interface.ViewModel;
    using Model;

    internal class PickListMergeViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        /// <summary>
        /// Receives (from, to) on save; both arguments are null on close, which lets the caller
        /// tell a cancel from a merge request.
        /// </summary>
        public Action<PickListRecord, PickListRecord> CloseCallback { get; set; }

        public ObservableCollection<PickListRecord> FromPickLists { get; set; }

        public ObservableCollection<PickListRecord> ToPickLists { get; set; }

        PickListRecord _fromPickList;
        public PickListRecord FromPickList
        {
            get { return _fromPickList; }
            set
            {
                _fromPickList = value;
                NotifyPropertyChanged("FromPickList");
            }
        }

        PickListRecord _toPickList;
        public PickListRecord ToPickList
        {
            get { return _toPickList; }
            set
            {
                _toPickList = value;
                NotifyPropertyChanged("ToPickList");
            }
        }

        

        /// <summary>
        /// Set only by CloseCommand, so it stays false after a save.
        /// </summary>
        public bool IsClosing { get; private set; }
        public System.Windows.Input.ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand",
                        param =>
                        {
                            IsClosing = true;
                            if (CloseCallback != null)
                            {
                                CloseCallback(null, null);
                            }
                        }, param => true);
            }
        }
        public System.Windows.Input.ICommand SaveCommand
        {
            get
            {
                return GetCommand("SaveCommand",
                        param =>
                        {
                            if (CloseCallback != null)
                            {
                                CloseCallback(FromPickList, ToPickList);
                            }
                        }, param =>
                        {
                            // A list cannot be merged into itself: save stays disabled until two
                            // different instances are chosen, compared by reference rather than by
                            // content.
                            return FromPickList != null && ToPickList != null && !ReferenceEquals(FromPickList, ToPickList);
                        });
            }
        }
    }
}
