/*
 * Backs a dialog for replacing an instruction's text: it holds the old and new text plus a record
 * status and entry date, and each setter raises a change notification for bindings. The caller
 * supplies CloseCallback to receive the result. SaveCommand passes NewText to it, and CloseCommand
 * sets IsClosing and passes null. TemplateSelectionCommand opens a template dialog and, when that
 * dialog finishes with a result, rebuilds NewText from the template output, so the text can be
 * filled from a template before saving.
 */
#region Using Directives

using NORVOTRO.Base;
using NORVOTRO.ViewModel;
using System;
using System.Windows.Input;
using NORVOTRO.View;
using NORVOTRO.Util;
using NORVOTRO.Templates;
using NORVOTRO.Model;

#endregion

namespace NORVOTRO.ViewModel {
    public class ReplaceInstructionViewModel : BaseViewModel {

        #region Public Fields

        public double Left { get; set; }

        public double Top { get; set; }

        public string RecStatus {
            get { return _recStatus; }
            set {
                _recStatus = value;
                NotifyPropertyChanged("RecStatus");
            }
        }

        public DateTime EnteredDate {
            get { return _enteredDate; }
            set {
                _enteredDate = value;
                NotifyPropertyChanged("EnteredDate");
            }
        }

        public string NewText {
            get { return _newText; }
            set {
                _newText = value;
                NotifyPropertyChanged("NewText");
            }
        }

        public string OldText {
            get { return _oldText; }
            set {
                _oldText = value;
                NotifyPropertyChanged("OldText");
            }
        }

        #endregion

        #region Private  Fields

        /// <summary>
        /// Strings start empty rather than null, so the NewText.Length check in SaveCommand works
        /// before any edit.
        /// </summary>
        private string _newText = "";
        private string _oldText = "";
        private DateTime _enteredDate;
        private string _recStatus = "";

        #endregion

        #region Public Properties

        public string CellName { get; set; }

        public bool ShowTemplate { get; set; }

        public ICommand TemplateSelectionCommand {
            get {
                // The command parameter must be a string; Piece with "^" supplies the template ID
                // from position 1 and the title from position 2.
                return GetCommand("TemplateSelectionCommand",
                                  new Action<object>(cp => {
                                      var templateInfo = (string)cp;

                                      TemplateViewModel vm = new TemplateViewModel {
                                                                                       TemplateID = templateInfo.Piece("^", 1),
                                                                                       Title = templateInfo.Piece("^", 2) + " Template"
                                                                                   };
                                      // An empty template string ends the command without opening
                                      // any dialog.
                                      if (vm.TemplateStr == "") {
                                          return;
                                      }

                                      TemplateView dlg = new TemplateView();
                                      vm.TView = dlg;
                                      dlg.Context = vm;

                                      // The wait cursor lasts only while the template is built and
                                      // its Text is read, and is restored when the using block
                                      // disposes it.
                                      using (new BusyCursor(Cursors.Wait)) {
                                          vm.Template = new Template(vm.TemplateStr);
                                          vm.Template.View = dlg;
                                          vm.Template.FDialog = true;
                                          vm.Template.FRealType = TemplateType.TtGroup;
                                          var z = vm.Template.Text; // just to load the template
                                      }

                                      // This is the template view model's own callback, not this
                                      // class's CloseCallback. It is set before ShowDialog, which
                                      // blocks until the dialog closes.
                                      vm.CloseCallback = (cr) => {
                                          dlg.Close();
                                          // A null result means the template dialog was cancelled,
                                          // and NewText is left untouched.
                                          if (cr != null) {
                                              var text = vm.Template.FBoilerplate.ToList();
                                              // GetText receives the boilerplate lines by ref and
                                              // may replace them with the filled-in text.
                                              vm.Template.View.GetText(ref text, true);

                                              WordProcessingField wp = new WordProcessingField();
                                              NewText = "";
                                              foreach (var texline in text) {
                                                  // Each output line becomes one row of a
                                                  // word-processing field, whose Value then becomes
                                                  // the new text.
                                                  wp.AddRow(texline);
                                              }

                                              NewText = wp.Value;
                                              NotifyPropertyChanged("NewText");
                                          }
                                      };

                                      dlg.ShowDialog();
                                  }),
                                  cp => true);
            }
        }

        public Action<string> CloseCallback { get; set; }

        public ICommand CloseCommand {
            get {
                return GetCommand("CloseCommand",
                                  new Action<object>((_) => {
                                      // IsClosing is set before the callback so the receiver can
                                      // tell a cancel from a save; null signals that no text is
                                      // returned.
                                      IsClosing = true;
                                      if (CloseCallback != null)
                                          CloseCallback(null);
                                  }),
                                  _ => true);
            }
        }

        public bool IsClosing { get; set; }

        public ICommand SaveCommand {
            get {
                return GetCommand("SaveCommand",
                                  new Action<object>((_) => {
                                      if (CloseCallback != null)
                                          CloseCallback(NewText);
                                  }),
                                  _ => (NewText.Length > 0));
            }
        }

        #endregion
    }
}
