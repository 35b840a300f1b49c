/*
 * Backs a dialog for entering instruction text, either typed or produced from a selectable
 * template. TemplateSelectionCommand opens a template dialog modally and, if that dialog closes
 * with a result, replaces InstructionText with the template's rendered rows. SaveCommand hands the
 * text to CloseCallback, while CloseCommand sets IsClosing and hands it null, so the owner tells a
 * save from a cancel by the callback argument.
 */
using System;
using System.Windows;
using System.Windows.Input;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Templates;
using NORVOTRO.View;
using NORVOTRO.Util;

namespace NORVOTRO.ViewModel
{
    public class AddInstructionViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        #region Properties
        public double Left { get; set; }
        public double Top { get; set; }
        public string InstructionText
        {
            get { return _instructionText; }
            // Every assignment is trimmed before it is stored, so surrounding whitespace never
            // reaches the callback; assigning null throws because Trim is called on it.
            set { _instructionText = value.Trim(); NotifyPropertyChanged("InstructionText"); }
        }

        public string CellName { get; set; }

        public bool ShowTemplate
        {
            // The template picker is hidden only for the cells named "ProviderText" and "OBNote";
            // any other CellName, including null, shows it.
            get { return (CellName != "ProviderText" && CellName != "OBNote"); }
        }
        private string _instructionText = "";

        #endregion Properties

        #region Commands
        /// <summary>
        /// Selectable Templates
        /// </summary>
        public ICommand TemplateSelectionCommand
        {
            get
            {
                return GetCommand("TemplateSelectionCommand",
                    cp =>
                    {
                        // The command parameter is a '^'-delimited string: piece 2 feeds the
                        // dialog title and piece 1 the template ID.
                        string str = (string) cp;
                        var vm = new TemplateViewModel
                        {
                            Title = str.Piece("^", 2) + " Template",
                            TemplateID = str.Piece("^", 1)
                        };

                        // An empty TemplateStr ends the command before any dialog is created.
                        if (vm.TemplateStr == "")
                            return;

                        var dlg = new TemplateView();

                        vm.TView = dlg;
                        dlg.Context = vm;

                        // The Template is built while the wait cursor shows. Text is read inside
                        // the same scope so that its getter also runs under the busy cursor; the
                        // value itself is discarded.
                        using (new BusyCursor(Cursors.Wait))
                        {
                            vm.Template = new Template(vm.TemplateStr) {View = dlg, FDialog = true, FRealType = TemplateType.TtGroup};

                            var txt = vm.Template.Text;
                        }
                        // Must be assigned before ShowDialog, which blocks until the dialog
                        // closes. A null argument means the template dialog was cancelled, and
                        // InstructionText is left unchanged.
                        vm.CloseCallback = cr =>
                        {
                            dlg.Close();

                            if (cr != null)
                            {
                                // The boilerplate is copied into a new list that GetText fills by
                                // reference, so the template's own FBoilerplate is not handed
                                // over.
                                var result = vm.Template.FBoilerplate.ToList();
                                vm.Template.View.GetText(ref result, true);
                                var wpfNew = new WordProcessingField();
                                // The text is cleared first. Each returned row is then added to a
                                // WordProcessingField, whose combined Value becomes the new,
                                // trimmed text.
                                InstructionText = "";
                                foreach (string r in result)
                                {
                                    wpfNew.AddRow(r);
                                }
                                InstructionText = wpfNew.Value;
                            }

                        };
                        dlg.ShowDialog();
                    },
                    cp => true);
            }
        }

        #region CloseCommand

        /// <summary>
        /// Invokes whatever is defined in the CloseCallback when executed
        /// </summary>

        public Action<string> CloseCallback { get; set; }

        public ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand",
                                    _ =>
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
        #endregion

        public bool IsClosing { get; set; }

        #region SaveCommand

        /// <summary>
        /// Passes the instruction text to the CloseCallback
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                // The callback runs only when a command parameter is supplied. The command is
                // enabled only while the trimmed text is non-empty.
                return GetCommand("SaveCommand",
                   parameter =>
                   {
                       if (parameter != null)
                       {
                           if ( CloseCallback != null)
                           {
                               CloseCallback(InstructionText);
                           }
                       }
                   },
                    parameter => InstructionText.Length > 0);
            }
        }
        #endregion
        #endregion Commands

       }
}
