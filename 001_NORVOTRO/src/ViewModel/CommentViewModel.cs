/*
 * Backs a comment editor limited to 160 characters. On save it returns the given CommentRecord
 * with its new narrative, and on close it returns null.
 */
namespace NORVOTRO.ViewModel {
    using System;
    using System.Windows.Input;
    using Base;
    using Interface.ViewModel;
    using Model;

    public class CommentViewModel : BaseViewModel, ICloseCommandProvider {
        private string _narrative = "";

        public Action<CommentRecord> CloseCallback { get; set; }

        public CommentRecord Comment { get; set; }
        public string Narrative {
            get { return _narrative; }

            set {
                // Longer input is dropped whole, leaving the old text in place. Accepted text
                // updates the counter, so 150 characters give "Chars left: 10".
                if (value.Length > 160)
                    return;
                _narrative = value;
                CharsLeft = "Chars left: " + (160 - _narrative.Length);
            }
        }

        /// <summary>
        /// Null until Narrative is first set, so the counter shows nothing at first.
        /// </summary>
        private string _charsLeft;

        public string CharsLeft {
            get { return _charsLeft; }
            set {
                if (value == _charsLeft) return;
                _charsLeft = value;
                NotifyPropertyChanged ("CharsLeft");
            }
        }

        public bool IsClosing { get; private set; }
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

        public ICommand SaveCommand {
            get {
                return GetCommand ("SaveCommand",
                    _ => {
                        // Comment must be set before saving, because its narrative is written
                        // here. The command needs at least four characters.
                        if (CloseCallback != null) {
                            Comment.Narrative = Narrative;
                            CloseCallback (Comment);
                        }
                    },
                    _ => Narrative.Length > 3);
            }
        }
    }
}
