/*
 * Manages quick pick lists. It is opened with the shared PickLists collection and opens the edit,
 * rename and copy dialogs, each closing its own view from its CloseCallback. Add asks
 * SnomedService for a term and writes the caret-separated fields into Problem through the SNOMED
 * and ICD wrapper properties, which read and write Problem directly. Save passes Problem to
 * CloseCallback once it has a concept ID, and Close passes null.
 */
using MSC.VC.Common;
using CDACommon.Service.Message;
using ViewModelBase = CDACommon.ViewModel.BaseViewModel;
using CDACommon.VueCentric;
using sydeLor.Model;
using sydeLor.Service.ProblemSupport;
using sydeLor.ViewModel.Problems;
using sydeLor.Views.PickList;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using NORVOTRO.Model;

namespace sydeLor.ViewModel.PickList
{   
    public class QuickPickManagerViewModel : ViewModelBase, ICloseCommandProvider, ISaveCommandProvider
    {
        private ObservableCollection<PickListItemRecord> _pickListItems = new ObservableCollection<PickListItemRecord>();
        private ObservableCollection<PickListRecord> _pickLists = new ObservableCollection<PickListRecord>();

        private PickListRecord _selectedPickList;
        private PickListItemRecord _selectedPickListItem;
        public ICommand QuickPickEditCommand => GetCommand("QuickPickEditCommand", _ =>
        {
            var quickpickeditview = new QuickPickEditView();
            var quickpickeditviewmodel = new QuickPickEditViewModel(PickLists)
            {
                Owner = quickpickeditview,
                Title = "Edit PickList"
            };

            quickpickeditview.DataContext = quickpickeditviewmodel;
            // The callback closes the view first, whether or not a record came back.
            quickpickeditviewmodel.CloseCallback = pr =>
            {
                quickpickeditview.Close();
                if (pr != null)
                {
                    
                }
            };
            quickpickeditview.ShowDialog(Owner);
        });
        public ICommand QuickPickAddCommand => GetCommand("QuickPickAddCommand", _ =>
        {
            // Exceptions from the lookup or from parsing its result are caught here and shown as
            // an error message. This includes an index error when the result has too few fields.
            try
            {
                GetSNOMEDCT();
            }
            catch (Exception ex)
            {
                MessageService.ErrorMessage(ex, "Get SNOMED CT Error");
            }
        }, _ => true);
        public ICommand QuickPickRenameCommand => GetCommand("QuickPickRenameCommand", _ =>
        {
            var quickpickeditview = new QuickPickRenameView();
            // The rename dialog receives this manager itself rather than a record. The command is
            // enabled only while a pick-list item is selected.
            var quickpickeditviewmodel = new QuickPickRenameViewModel(this)
            {
                Owner = quickpickeditview,
                Title = "Rename PickList"
            };

            quickpickeditview.DataContext = quickpickeditviewmodel;
            quickpickeditviewmodel.CloseCallback = pr =>
            {
                quickpickeditview.Close();
                if (pr != null)
                {

                }
            };
            quickpickeditview.ShowDialog(Owner);
        }, _ => SelectedPickListItem != null);
        public ICommand QuickPickDeleteCommand => GetCommand("QuickPickDeleteCommand", cp =>
        {
            // The confirmation text reads SelectedPickListItem.SNOMEDDesc; the can-execute check
            // ensures an item is selected.
            if (Utility.Confirm("Are you sure that you want to delete the Selected Items?\r\n\r\n" + SelectedPickListItem.SNOMEDDesc + "\r\n\r\nTHIS DOES NOT DELETE CURRENTLY"))
                 try
                {
                }
                catch (Exception ex)
                {
                    MessageService.ErrorMessage(ex, "Get SNOMED CT Error");
                }
        }, cp => (SelectedPickListItem != null));
        public ICommand QuickPickCopyCommand => GetCommand("QuickPickCopyCommand", _ =>
        {
            var quickpickcopyview = new QuickPickCopyView();
            // The copy dialog gets PickLists by assignment, the same collection instance.
            var quickpickcopyviewmodel = new QuickPickCopyViewModel
            {
                Owner = quickpickcopyview,
                Title = "Copy PickList",
                PickLists = PickLists
            };

            quickpickcopyview.DataContext = quickpickcopyviewmodel;
            quickpickcopyviewmodel.CloseCallback = pr =>
            {
                quickpickcopyview.Close();
                if (pr != null)
                {

                }
            };
            quickpickcopyview.ShowDialog(Owner);
        }, _ => SelectedPickListItem != null);
        public ICommand QuickPickZeroFreqCommand => GetCommand("QuickPickZeroFreqCommand", _ => { }, _ => SelectedPickListItem != null);
        public ICommand QuickPickImportCommand => GetCommand("QuickPickImportCommand", _ => { }, _ => true);
        public ICommand QuickPickExportCommand => GetCommand("QuickPickExportCommand", _ => { }, _ => SelectedPickListItem != null);
        /// <summary>
        /// Splits the service result on '^' into description ID, concept ID, description and ICD.
        /// For example, "D1^C1^Term^X1" sets the four properties in that order. Nothing is written
        /// when either of the first two fields is empty. A result without a caret throws at
        /// inputline[1]. With two or three fields, the index error reaches the caller before
        /// any property is written.
        /// </summary>
        private void GetSNOMEDCT()
        {
            string checkdescriptionID = "";
            string result = SnomedService.ExecuteSubList(checkdescriptionID, "");
            string[] inputline = result.Split('^');
            if (inputline[0] != "" && inputline[1] != "")
            {
                string description = inputline[2];
                string icd = inputline[3];
                SNOMEDDescID = inputline[0];
                SNOMEDConceptID = inputline[1];
                SNOMEDCTDesc = description;
                ICD = icd;
            }
            // Raised after every lookup, even when nothing was written, so bindings on Problem
            // refresh.
            NotifyPropertyChanged("Problem");
        }

        public PickListRecord SelectedPickList
        {
            get { return _selectedPickList; }
            set
            {
                _selectedPickList = value;
                if (value != null) LoadPickListItems(value.IEN);
                NotifyPropertyChanged("SelectedPickList");
            }
        }
        public ObservableCollection<PickListItemRecord> PickListItems
        {
            get { return _pickListItems; }
            set
            {
                _pickListItems = value;
                NotifyPropertyChanged("PickListItems");
            }
        }
        public PickListItemRecord SelectedPickListItem
        {
            get { return _selectedPickListItem; }
            set
            {
                _selectedPickListItem = value;
                NotifyPropertyChanged("SelectedPickListItem");
            }
        }

        public void LoadPickListItems(string ien)
        {
            PickListItems = PickListRepos.LoadPickListItems(ien);
        }
        /// <summary>
        /// These wrappers forward to Problem without a null check, so Problem must be assigned
        /// before they or the Save check are read.
        /// </summary>
        public string SNOMEDConceptID
        {
            get { return Problem.SNOMEDConceptID; }
            set
            {
                Problem.SNOMEDConceptID = value;
                NotifyPropertyChanged("SNOMEDConceptID");
            }
        }
        public string SNOMEDDescID
        {
            get { return Problem.SNOMEDDescID; }
            set
            {
                Problem.SNOMEDDescID = value;
                NotifyPropertyChanged("SNOMEDDescID");
                // Also raises Problem so that bindings on the whole record update. ICD instead
                // skips notifying when the value is unchanged, while the other wrappers always
                // notify.
                NotifyPropertyChanged("Problem");
            }
        }
        public string SNOMEDCTDesc
        {
            get { return Problem.SNOMEDDesc; }
            set
            {
                Problem.SNOMEDDesc = value;
                NotifyPropertyChanged("SNOMEDCTDesc");
                NotifyPropertyChanged("Problem");
            }
        }
        public string ICD
        {
            get { return Problem.ICD; }
            set
            {
                if (value == Problem.ICD) return;
                Problem.ICD = value;
                NotifyPropertyChanged("ICD");
            }
        }


        public Action<RpmsProblemRecord> CloseCallback { get; set; }
        public RpmsProblemRecord Problem { get; set; } = new RpmsProblemRecord();
        public QuickPickManagerViewModel(ObservableCollection<PickListRecord> pickLists)
        {
            PickLists = pickLists;
        }

        public bool IsClosing { get; private set; }
        public ICommand CloseCommand => GetCommand("CloseCommand", _ =>
        {
            IsClosing = true;
            CloseCallback?.Invoke(null);
        });
        public ICommand SaveCommand => GetCommand("SaveCommand", _ =>
        {
            CloseCallback?.Invoke(Problem);
        }, _ => !string.IsNullOrEmpty(Problem.SNOMEDConceptID));

        public ObservableCollection<PickListRecord> PickLists
        {
            get { return _pickLists; }
            set
            {
                _pickLists = value;
                // Reads PickLists[0].IEN, so the constructor throws when it is given an empty
                // collection.
                LoadPickListItems(PickLists[0].IEN);
                NotifyPropertyChanged("PickLists");
            }
        }
    }
}
