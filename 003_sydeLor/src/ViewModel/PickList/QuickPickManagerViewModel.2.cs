/*
 * View model behind the quick-pick manager window: it holds the pick lists, the selected list and
 * item, and a ProblemRecord whose SNOMED fields it exposes as bindable properties. The edit,
 * rename and copy commands each open a child dialog, hand it a view model built from this instance
 * or its PickLists, and wire that child's CloseCallback to close the dialog. The add command fills
 * the Problem fields from a SNOMED service reply through GetSNOMEDCT and reports any exception
 * through ShowMessage. Close and Save hand null or the Problem to CloseCallback, which whoever
 * opens this view model sets.
 */
using System;
using System.Windows;
using System.Windows.Input;
using BEHSNMDSvc;
using sydeLor.Model;
using sydeLor.Model.Problems;
using sydeLor.Properties;
using sydeLor.ViewModel.Problems;
using sydeLor.Views.Problems;
using MSC.VC.Common;
using SNMDSVC = BEHSNMDSvc.SNMDSVC;
using System.Collections.ObjectModel;
using sydeLor.Business.PickLists;
using sydeLor.Model.Provider;
using sydeLor.Views.PickList;

namespace sydeLor.ViewModel.PickList
{
    /// <summary>
    /// Constructed with the pick lists to manage. Problem must be assigned before the SNOMED
    /// properties, the add command's field copy or SaveCommand's predicate are used, since each of
    /// them reads through it.
    /// </summary>
    public class QuickPickManagerViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        #region Commands

        public ICommand QuickPickEditCommand
        {
            get
            {
                return GetCommand(
                    "QuickPickEditCommand",
                    delegate
                        {
                            var dlg = new QuickPickEditView();
                            var context = new QuickPickEditViewModel(PickLists)
                            {
                                Owner = dlg,
                                Title = "Edit PickList"
                            };

                            dlg.Context = context;
                            // The callback closes the dialog before it inspects the record, so the
                            // dialog closes whether it is given null or a record.
                            context.CloseCallback = pr =>
                                                        {
                                                            dlg.Close();
                                                            if (pr != null)
                                                            {
                                                            }
                                                        };

                            dlg.ShowDialog(Owner);
                        },
                        _ => true);
            }
        }

        public ICommand QuickPickAddCommand
        {
            get
            {
                return GetCommand(
                    "QuickPickAddCommand",
                    _ =>
                    {
                        try
                        {
                            // Any failure in the lookup is shown in a message box instead of
                            // leaving the command: a failed service cast or call, a short reply,
                            // or an unset Problem.
                            GetSNOMEDCT();
                        }
                        catch (Exception ex)
                        {
                            ShowMessage(Owner, ex.Message, "Get SNOMED CT Error");
                        }
                    },
                    _ => true);
            }
        }


        public ICommand QuickPickRenameCommand
        {
            get
            {
                return GetCommand(
                    "QuickPickRenameCommand",
                    delegate
                    {
                        var dlg = new QuickPickRenameView();
                        // The rename dialog receives this manager itself, which it keeps in its
                        // read-only PickList field, not just the pick-list collection.
                        var context = new QuickPickRenameViewModel(this)
                        {
                            Owner = dlg,
                            Title = "Rename PickList"
                        };

                        dlg.Context = context;
                        // QuickPickRenameViewModel passes null from its CloseCommand and its
                        // Problem from its SaveCommand, so this one callback closes the dialog in
                        // both cases.
                        context.CloseCallback = delegate(ProblemRecord pr)
                        {
                            dlg.Close();
                            if (pr != null)
                            {
                            }
                        };

                        dlg.ShowDialog(Owner);
                    },
                    _ => SelectedPickListItem != null);
            }
        }

        public ICommand QuickPickDeleteCommand
        {
            get
            {
                return GetCommand(
                    "QuickPickDeleteCommand",
                    delegate(object cp)
                    {
                        // The command's predicate requires a selected item, whose SNOMEDDesc is
                        // placed in the confirmation text.
                        if (Utility.Confirm("Are you sure that you want to delete the Selected Items?\r\n\r\n" + SelectedPickListItem.SNOMEDDesc+"\r\n\r\nTHIS DOES NOT DELETE CURRENTLY") == true)
                        {
                            try
                            {
                            }
                            catch (Exception ex)
                            {
                                ShowMessage(Owner, ex.Message, "Get SNOMED CT Error");
                            }
                        }
                    },
                    d =>SelectedPickListItem != null);           
                
            }
        }

        public ICommand QuickPickCopyCommand
        {
            get
            {
                return GetCommand(
                    "QuickPickCopyCommand",
                    delegate
                    {
                        var dlg = new QuickPickCopyView();
                        // Unlike the edit dialog, the copy view model is built with no arguments
                        // and receives PickLists through its property initializer.
                        var context = new QuickPickCopyViewModel()
                        {
                            Owner = dlg,
                            Title = "Copy PickList",
                            PickLists = PickLists
                        };

                        dlg.Context = context;
                        context.CloseCallback = delegate(PickListRecord pr)
                        {
                            dlg.Close();
                            if (pr != null)
                            {
                            }
                        };

                        dlg.ShowDialog(Owner);
                    },
                    _ => SelectedPickListItem != null);
            }
        }

        public ICommand QuickPickZeroFreqCommand
        {
            get
            {
                return GetCommand(
                    "QuickPickZeroFreqCommand",
                    _ =>
                        {

                        },
                        _ => SelectedPickListItem != null);
            }
        }

        public ICommand QuickPickImportCommand
        {
            get
            {
                return GetCommand(
                    "QuickPickImportCommand",
                    _ =>
                        {

                        },
                        _ => true);
            }
        }

        public ICommand QuickPickExportCommand
        {
            get
            {
                return GetCommand(
                    "QuickPickExportCommand",
                    _ =>
                        {

                        },
                        _ => SelectedPickListItem != null);
            }
        }

        
        #endregion

        #region Properties

        PickListRecord _selectedPickList;
        public PickListRecord SelectedPickList
        {
            get { return _selectedPickList; }
            set
            {
                _selectedPickList = value;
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

        PickListItemRecord _selectedPickListItem;
        public PickListItemRecord SelectedPickListItem
        {
            get { return _selectedPickListItem; }
            set
            {
                _selectedPickListItem = value;
                NotifyPropertyChanged("SelectedPickListItem");
            }
        }

        #endregion

        #region Methods
         public static void LoadPickListItems(string ien)
         {
         }
        #endregion

        #region Properties

        public string SNOMEDConceptID
        {
            // Reads and writes go straight through to Problem, so any access while Problem is null
            // throws NullReferenceException.
            get { return Problem.SNOMEDConceptID; }
            set
            {
                Problem.SNOMEDConceptID = value;
                NotifyPropertyChanged("SNOMEDConceptID");
                // EnableUseAsPOV is raised too, so bindings to that name re-read it whenever the
                // concept id changes.
                NotifyPropertyChanged("EnableUseAsPOV");
            }
        }

        public string SNOMEDDescID
        {
            get { return Problem.SNOMEDDescID; }
            set
            {
                Problem.SNOMEDDescID = value;
                NotifyPropertyChanged("SNOMEDDescID");
            }
        }

        public string SNOMEDCTDesc
        {
            get { return Problem.SNOMEDDesc; }
            set
            {
                Problem.SNOMEDDesc = value;
                // A description change also raises ProviderNarrative and SNOMEDCTDescPseudo, so
                // bindings to those names refresh along with this one.
                NotifyPropertyChanged("SNOMEDCTDesc");
                NotifyPropertyChanged("ProviderNarrative");
                NotifyPropertyChanged("SNOMEDCTDescPseudo");
            }
        }

        public string ICD
        {
            get { return Problem.ICD; }
            set
            {
                // Unlike the other SNOMED setters, an ICD equal to the current one raises no
                // notification and leaves Problem untouched.
                if (value == Problem.ICD) return;
                Problem.ICD = value;
                NotifyPropertyChanged("ICD");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Static, so the add command's error path needs no instance; it builds a MessageView with
        /// its own MessageViewModel holding the text and title, and shows it with the given owner.
        /// </summary>
        public static void ShowMessage(Window owner, string text, string title)
        {
            var dlg = new MessageView();
            var context = new MessageViewModel()
            {
                Owner = dlg,
                Message = text,
                Title = title
            };
            dlg.Context = context;
            dlg.ShowDialog(owner);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Starts as an empty collection, so bindings to PickListItems see a non-null list before
        /// any assignment.
        /// </summary>
        private ObservableCollection<sydeLor.Model.PickListItemRecord> _pickListItems = new ObservableCollection<sydeLor.Model.PickListItemRecord>();
        private ObservableCollection<PickListRecord> _pickLists = new ObservableCollection<PickListRecord>(); 
        /// <summary>
        /// Because assignment goes through the PickLists setter, the constructor needs a non-empty
        /// collection: the setter reads the first entry's IEN.
        /// </summary>
        public QuickPickManagerViewModel(ObservableCollection<PickListRecord> pickLists)
        {
            PickLists = pickLists;
        }

        public Action<ProblemRecord> CloseCallback { get; set; }

        /// <summary>
        /// Set only by CloseCommand, and before the callback runs, so code reached from the
        /// callback already sees true.
        /// </summary>
        public bool IsClosing { get; private set; }

        public ProblemRecord Problem { get; set; }

        #endregion

        #region Presenter

        public ICommand CloseCommand
        {
            get
            {
                return GetCommand(
                    "CloseCommand",
                    delegate
                    {
                        IsClosing = true;

                        if (CloseCallback != null)
                        {
                            CloseCallback(null);
                        }
                    },
                    _ => true);
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                // The predicate reads Problem.SNOMEDConceptID directly, so Problem must be
                // assigned before the command is queried; saving is enabled once a concept id is
                // present.
                return GetCommand(
                    "SaveCommand",
                    delegate
                        {
                            if (CloseCallback != null)
                            {
                                // Save hands back the current Problem, so the owner can tell a
                                // save (non-null) from a close (null).
                                CloseCallback(Problem);
                            }
                        },
                        _ => !string.IsNullOrEmpty(Problem.SNOMEDConceptID));
            }
        }
        public ObservableCollection<PickListRecord> PickLists
        {
            get { return _pickLists; }
            set
            {
                _pickLists = value;
                // Only the first list's IEN is used. An empty collection throws
                // ArgumentOutOfRangeException and null throws NullReferenceException, after the
                // field has already been replaced and before PickLists is announced.
                LoadPickListItems(PickLists[0].IEN);
                NotifyPropertyChanged("PickLists");
            
            }
        }
        #endregion

        private void GetSNOMEDCT()
        {
            var sql = "";
            // The service is found by ProgID in the current VC session and cast. A null result
            // makes the next call throw, and an object of another type fails the cast.
            var svc = (SNMDSVC)VCInit.VCSession().FindServiceByProgID("BEHSNMDSVC.SNMDSVC");

            // The query passed is an empty string. The reply is a single caret-delimited string.
            string res = svc.ExecuteSubList(sql, "");
            string[] _res = res.Split('^');
            // Fields are copied only when both ids are present. A reply with fewer than four parts
            // throws IndexOutOfRangeException before any field is copied, which the add command
            // catches and reports.
            if (_res[0] != "" && _res[1] != "")
            {
                // Example: a reply "A^B^C^D" sets SNOMEDDescID to A, SNOMEDConceptID to B,
                // SNOMEDCTDesc to C and ICD to D, each through its notifying setter.
                var desc = _res[2];
                var icd = _res[3];
                SNOMEDDescID = _res[0];
                SNOMEDConceptID = _res[1];
                SNOMEDCTDesc = desc;
                ICD = icd;
                // AsthmaClassifications is raised only after the fields are copied, while Problem
                // is raised whether or not any field changed.
                NotifyPropertyChanged("AsthmaClassifications");
            }
            NotifyPropertyChanged("Problem");
        }
    }
}
