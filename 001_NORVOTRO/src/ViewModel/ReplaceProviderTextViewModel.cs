/*
 * Backs a dialog that shows a provider text and takes its replacement. It hands the trimmed new
 * text to CloseCallback on save and null on close.
 */
namespace NORVOTRO.ViewModel {
    using System;
    using System.Windows.Input;
    using Base;
    using Interface.ViewModel;

    public class ReplaceProviderTextViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider {

        private string _oldText = "";
        private string _newText = "";

        public double Left { get; set; }
        public double Top { get; set; }

        public string OldText {
            get { return _oldText; }
            set {
                _oldText = value;
                NotifyPropertyChanged ("OldText");
            }
        }

        public string NewText {
            get { return _newText; }
            set {
                // OldText is stored as given, but NewText is trimmed, so "  x " becomes "x", and a
                // null NewText throws.
                _newText = value.Trim ();
                NotifyPropertyChanged ("NewText");
            }
        }

        public Action<string> CloseCallback { get; set; }
        public ICommand CloseCommand {
            get {
                return GetCommand ("CloseCommand",
                    _ => {
                        // IsClosing turns true before the callback runs, so the callback can read
                        // it.
                        IsClosing = true;
                        CloseCallback?.Invoke (null);
                    },
                    _ => true);
            }
        }

        public bool IsClosing { get; set; }
        public ICommand SaveCommand {
            get {
                // Save stays disabled until the trimmed new text has at least one character.
                return GetCommand ("SaveCommand",
                    _ => {
                        CloseCallback?.Invoke (NewText);
                    },
                    _ => NewText.Length > 0);
            }
        }
    }
}
