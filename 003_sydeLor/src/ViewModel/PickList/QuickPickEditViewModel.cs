/*
 * Drives the pick-list edit dialog, working on the PickLists collection handed over by the
 * manager. Edit and Delete are enabled only while SelectedPickList is set. Save passes Problem to
 * CloseCallback and Close passes null. Both call CloseCallback without a null check, so the opener
 * assigns it before showing the dialog.
 */
using MSC.VC.Common;
using CDACommon.Service.Message;
using ViewModelBase = CDACommon.ViewModel.BaseViewModel;
using sydeLor.Model;
using sydeLor.Service.ProblemSupport;
using sydeLor.ViewModel.Problems;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using NORVOTRO.Model;

namespace sydeLor.ViewModel.PickList
{
    internal class QuickPickEditViewModel : ViewModelBase, ICloseCommandProvider, ISaveCommandProvider
    {
       
        ObservableCollection<PickListRecord> _pickLists = new ObservableCollection<PickListRecord>();

        public Action<RpmsProblemRecord> CloseCallback { get; set; }
        /// <summary>
        /// Keeps the collection by reference, so it is the same instance the manager and the
        /// selection window hold.
        /// </summary>
        public QuickPickEditViewModel(ObservableCollection<PickListRecord> pickLists)
        {
            PickLists = pickLists;
        }
        public RpmsProblemRecord Problem { get; set; } = new RpmsProblemRecord();
        public PickListRecord SelectedPickList { get; set; }
        public ObservableCollection<PickListRecord> PickLists
        {
            get { return _pickLists; }
            set
            {
                _pickLists = value;
                NotifyPropertyChanged("PickLists");
            }
        }
        public ICommand AddCommand => GetCommand("AddCommand", _ => { }, _ => true);
        public ICommand EditCommand => GetCommand("EditCommand", _ => { }, _ => (SelectedPickList != null));
        public ICommand DeleteCommand => GetCommand("DeleteCommand", cp =>
        {
            // The confirmation text reads SelectedPickList.PickListName; the can-execute check
            // ensures a list is selected when this runs.
            if (Utility.Confirm("Are you sure that you want to delete the Selected Items?\r\n\r\n" + SelectedPickList.PickListName + "\r\n\r\nTHIS DOES NOT DELETE CURRENTLY"))
                 try
                {
                }
                catch (Exception ex)
                {
                    MessageService.ErrorMessage(ex, null);
                }
        }, cp => (SelectedPickList != null));

        public bool IsClosing { get; private set; }
        public ICommand CloseCommand => GetCommand("CloseCommand", _ => CloseCallback(null));
        /// <summary>
        /// The Save check reads Problem.SNOMEDConceptID. A null Problem or a null or empty
        /// concept ID disables Save.
        /// </summary>
        public ICommand SaveCommand => GetCommand("SaveCommand", _ => CloseCallback(Problem), _ => !string.IsNullOrEmpty(Problem?.SNOMEDConceptID));
    }
}
