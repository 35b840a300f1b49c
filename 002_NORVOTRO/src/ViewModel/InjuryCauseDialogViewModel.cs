/*
 * Looks up injury causes for a hint through ProblemRepos and lists them for the user to pick from.
 * The lookup passes the patient's sex taken from the ProblemViewModel and the encounter date from
 * Context. Picking a non-null item copies its MappedICD and SNOMEDDesc into the ProblemViewModel
 * at once, before any save. Close restores the values the problem held when the dialog was created
 * and sends null through InjuryCauseDialogCallback, and Save sends the current selection.
 */
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using CDACommon.Service.Message;
using CDACommon.VueCentric;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace NORVOTRO.ViewModel
{

    public class InjuryCauseDialogViewModel : BaseViewModel,ICloseCommandProvider,ISaveCommandProvider
    {
        private List<ItemRecord> _injuryCauseList = new List<ItemRecord>();
        private readonly ProblemViewModel _pvm;

       /// <summary>
       /// The flags start as ICD true and lexicon false, and each setter sets the other flag to the
       /// inverse. Neither setter raises change notifications.
       /// </summary>
       private bool _isICD = true;
       

        private readonly string _originalInjuryID;
        private readonly string _originalInjuryDescription;

        public InjuryCauseDialogViewModel(ProblemViewModel pvm, string injuryCauseHint)
        {
            _pvm = pvm;
            _originalInjuryID = pvm.ResolvedInjuryID;
            _originalInjuryDescription = pvm.ResolvedInjuryDescription;
            DialogInjuryHint = injuryCauseHint;
        }

        public ICommand RetrieveInjuryCausesCommand
        {
            get
            {
                return GetCommand("RetrieveInjuryCausesCommand",
                 _ =>
                 {
                     // Failures are shown through MessageService only when retrieval runs from
                     // this command. A direct call to RetrieveInjuryCauses lets the exception
                     // reach its caller.
                     try
                     {
                         RetrieveInjuryCauses();
                     }
                     catch (Exception ex)
                     {
                         MessageService.ErrorMessage(ex, "Injury causes retrieval Error");
                     }
                 },
                 _ => true);
            }
        }

        private ItemRecord _selectedIDAndDescription;

        public ItemRecord SelectedIDAndDescription
        {
            get { return _selectedIDAndDescription; }
            set
            {
                if (value != null)
                {
                    _selectedIDAndDescription = value;
                    // These writes happen on selection itself; closing the dialog with null puts
                    // the earlier values back.
                    _pvm.ResolvedInjuryID = value.MappedICD;
                    _pvm.ResolvedInjuryDescription = value.SNOMEDDesc;
                    NotifyPropertyChanged("SelectedIDAndDescription");
                }
            }
        }

        public string DialogInjuryHint { get; set; }

        public bool IsLexicon
        {
            get => _isLexicon;
            set
            {
                _isICD = !value;
                _isLexicon = value;
            }
        }

        private bool _isLexicon;

        public bool IsICD
        {
            get => _isICD;
            set
            {
                _isLexicon = !value;
                _isICD = value;
            }
        }

        public Action<ItemRecord> InjuryCauseDialogCallback { get; set; }

        public List<ItemRecord> InjuryCauseList
        {
            get => _injuryCauseList;
            set
            {
                _injuryCauseList = value;
                NotifyPropertyChanged("InjuryCauseList");
            }
        }
        public void RetrieveInjuryCauses()
        {
           
            int inOutPatientNumber = 1;
            // Any patient who is not IsFemale is sent as "M".
            string genderName = _pvm.IsFemale ? "F" : "M";
             // Assigning through the property raises InjuryCauseList change notification, so the
             // bound list shows the new results.
             InjuryCauseList = ProblemRepos.RetrieveInjuryCauses(DialogInjuryHint, inOutPatientNumber, Context.Encounter.DateTime, genderName, 2, 0);

        }

        public bool IsClosing { get; private set; }

        public ICommand CloseCommand => GetCommand("CloseCommand",
           _ =>
           {
               IsClosing = true;
               _pvm.ResolvedInjuryID = _originalInjuryID;
               _pvm.ResolvedInjuryDescription = _originalInjuryDescription;
                InjuryCauseDialogCallback?.Invoke(null);
           },
           _ => true);

        public ICommand SaveCommand => GetCommand("SaveCommand",
          _ =>
          {
              
                // Save is always enabled, so this can pass null when nothing was picked.
                InjuryCauseDialogCallback?.Invoke(SelectedIDAndDescription);
          },
          _ => true);
    }
}
