/*
 * Lets the user pick one laterality record out of LatList and hands it back through CloseCallback.
 * The SelectedLat setter ignores null, so once a record is chosen the selection cannot be cleared
 * through the property. CloseCommand sets IsClosing and reports null. SaveCommand reports the
 * chosen record and is enabled only while a record is selected, so a save never passes null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows;

using NORVOTRO.Base;
using NORVOTRO.Model;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model.Repository;

namespace NORVOTRO.ViewModel
{
    //=========================================================================
    public class DuplicateLatViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        #region Data Members
        //---------------------------------------------------------------------
        private LatDupRecord _selectedLat;

        //---------------------------------------------------------------------
        private List<LatDupRecord> _latList;
        #endregion

        #region Public Members

        /// <summary>
        /// The selected laterality record
        /// </summary>
        public LatDupRecord SelectedLat
        {
            get
            {
                return _selectedLat;
            }

            set
            {
                // A null assignment, such as a bound list clearing its selection, is dropped
                // without any notification, so SelectedLat keeps its last record.
                if (value != null)
                {
                    _selectedLat = value;
                    NotifyPropertyChanged("SelectedLat");
                }
            }
        }


        /// <summary>
        /// Interface method
        /// </summary>
        public Action<LatDupRecord> CloseCallback { get; set; }

        /// <summary>
        /// The laterality record list
        /// </summary>
        public List<LatDupRecord> LatList
        {
            get
            {
                return _latList;
            }
            set
            {
                _latList = value;
                NotifyPropertyChanged("LatList");
            }
        }
        #endregion Public Members

        #region Commands
        public bool IsClosing { get; private set; }
        public ICommand CloseCommand
        {
            get
            {
                return GetCommand(
                   value: _ =>
                   {
                      IsClosing = true;
                      if (CloseCallback != null)
                      {
                           // Null tells the caller that nothing was chosen. It cannot be confused
                           // with a save, because a save always carries a non-null record.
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
                    // The canExecute check below keeps this command disabled until SelectedLat is
                    // set. Because the setter refuses null, the command stays enabled from the
                    // first pick onward.
                    return GetCommand(
                       value: _ =>
                       {
                           if (CloseCallback != null)
                           {
                               CloseCallback(SelectedLat);
                           }
                       },
                        canExecute: _ => SelectedLat != null);
                }
            }

        #endregion Commands
    }
}
