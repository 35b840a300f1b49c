/*
 * Backs the dialog for writing an instruction's text, either typed in or filled from a template.
 * TemplateSelectionCommand opens a template dialog and, when it closes with a template, rebuilds
 * InstructionText from the template's lines. CloseCommand hands null to CloseCallback and
 * SaveCommand hands over the text, so the owner tells cancel from save by null.
 */
namespace NORVOTRO.ViewModel {
    using System;
    using System.Windows;
    using System.Windows.Input;
    using Base;
    using Interface.ViewModel;
    using Model;
    using Templates;
    using Templates.Util;
    using Util;
    using View;
    using View.PatientList;

    public class AddInstructionViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider {
        private string _instructionText = "";

        public double Left { get; set; }
        public double Top { get; set; }

        public string InstructionText {
            get { return _instructionText; }
            set {
                // Trimming drops the trailing newline that the template rows leave. A null value
                // throws here.
                _instructionText = value.Trim ();
                NotifyPropertyChanged ("InstructionText");
            }
        }

        public string CellName { get; set; }

        /// <summary>
        /// The template picker is hidden for the ProviderText and OBNote cells only.
        /// </summary>
        public bool ShowTemplate { get { return CellName != "ProviderText" && CellName != "OBNote"; } }

        public ICommand TemplateSelectionCommand
        {
            get
            {
                return GetCommand("TemplateSelectionCommand", parameter =>
                {
                    // The parameter is a "^"-delimited string: piece 1 is the template id, and
                    // piece 2 starts the title.
                    var cellName = (string)parameter;
                    var viewModel = new TemplateViewModel
                    {
                        Title = cellName.Piece("^", 2) + " Template",
                        TemplateID = cellName.Piece("^", 1)
                    };
                    // An empty TemplateStr ends the command before any dialog is made.
                    if (viewModel.TemplateStr == "")
                        return;
                    var dialog = new TemplateView();
                    viewModel.TView = dialog;
                    dialog.Context = viewModel;

                    using (new BusyCursor(Cursors.Wait))
                    {
                        viewModel.Template = new Template(viewModel.TemplateStr)
                        {
                            View = dialog,
                            FDialog = true,
                            FRealType = TemplateType.TtGroup
                        };
                        var tt = viewModel.Template.Text;
                    }
                    // Runs when the template dialog reports its result. A null template counts as
                    // a cancel and leaves InstructionText as it was.
                    viewModel.CloseCallback = (template) =>
                    {
                        dialog.Close();
                        if (template != null)
                        {
                            // The boilerplate lines are copied into a list that is passed by ref,
                            // so GetText can change it in place.
                            var lines = viewModel.Template.FBoilerplate.ToList();
                            viewModel.Template.View.GetText(ref lines, true);
                            var textField = new WordProcessingField();
                            // Each line becomes one row: "a" and "b" give "a", newline, "b",
                            // newline, which the setter trims to end at "b".
                            InstructionText = "";
                            foreach (var line in lines)
                                textField.AddRow(line);
                            InstructionText = textField.Value;
                        }
                    };
                    dialog.ShowDialog();
                },
                parameter => true);
            }
        }

        public Action<string> CloseCallback { get; set; }
        public ICommand CloseCommand {
            get {
                return GetCommand ("CloseCommand",
                    _ => {
                        IsClosing = true;
                        CloseCallback?.Invoke (null);
                    },
                    _ => true);
            }
        }

        public bool IsClosing { get; set; }
        public ICommand SaveCommand {
            get {
                return GetCommand ("SaveCommand",
                    parameter => {
                        // Nothing is sent without a parameter, and the command stays disabled
                        // while the trimmed text is empty.
                        if (parameter != null && CloseCallback != null) {
                            CloseCallback (InstructionText);
                        }
                    },
                    parameter => InstructionText.Length > 0);
            }
        }
    }
}
