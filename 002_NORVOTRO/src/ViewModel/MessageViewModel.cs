/*
 * Backs an informational message dialog: the view shows Message, and CloseCommand flags the model
 * as closing, then returns control through CloseCallback.
 */
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using System;
using System.Windows.Input;

namespace NORVOTRO.ViewModel
{
    /// <summary>
    /// Message 알림창 뷰모델 클래스
    /// </summary>
    public class MessageViewModel : BaseViewModel, ICloseCommandProvider
    {

        private string _message;

        public Action<string> CloseCallback { get; set; }
        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                // Notifies the view, so a message set after binding still appears.
                NotifyPropertyChanged(nameof(Message));
            }
        }
        
        public bool IsClosing { get; private set; }

        

        public ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand", param =>
                {
                    IsClosing = true;
                    // The callback always gets null; with none set, only IsClosing changes.
                    CloseCallback?.Invoke(null);
                }, param => true);
            }
        }
    }
}
