/*
 * Edits the narrative of a CommentRecord, capped at 160 characters, with a running "Chars left"
 * label. SaveCommand writes the narrative into Comment and passes that record to CloseCallback,
 * while CloseCommand passes null.
 */
using System;
using System.Windows.Input;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;

// ReSharper disable once CheckNamespace
namespace NORVOTRO.ViewModel {

    public class CommentViewModel : BaseViewModel, ICloseCommandProvider {

        public Action<CommentRecord> CloseCallback { get; set; }

        public CommentRecord Comment { get; set; }

        public string Narrative {
            get { return _narrative; }
            set {
                // Values over 160 characters are dropped silently and the previous text is kept.
                // For 150 characters, CharsLeft becomes "Chars left: 10". No change notification
                // is raised for Narrative itself.
                if (value.Length > 160)
                    return;
                _narrative = value;
                CharsLeft = "Chars left: " + (160 - _narrative.Length);
                }
                }

        public string CharsLeft {
            get { return _charsLeft; }
            set {
                // Notification is skipped when the label is unchanged. CharsLeft stays null until
                // Narrative is first set.
                if (value == _charsLeft) return;
                _charsLeft = value; NotifyPropertyChanged("CharsLeft"); }
        }

        public bool IsClosing { get; private set; }

        public ICommand CloseCommand {
            get {
                return GetCommand("CloseCommand",
                    _ => {
                        IsClosing = true;
                        if (CloseCallback != null) {
                            CloseCallback(null);
                        }
                    },
                    _ => true);
            }
        }

        public ICommand SaveCommand {
            get {
                // Comment must be set by the caller before saving, since its Narrative is written
                // here. Saving needs at least four characters.
                return GetCommand("SaveCommand",
                    _ => {
                        if (CloseCallback != null) {
                            Comment.Narrative = Narrative;
                            CloseCallback(Comment);
                        }
                    },
                    _ => Narrative.Length > 3);
            }
        }

        private string _narrative = "";
        private string _charsLeft;
    }
}
