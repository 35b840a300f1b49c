/*
 * Backs a yes/no confirmation dialog that shows a message and an item description, with an
 * optional comment field switched by GetComment. SaveCommand reports true to CloseCallback, and
 * CloseCommand reports false after setting IsClosing. The answer itself carries the decision, and
 * Comment is read from the view model afterwards.
 */
using System;
using System.Windows.Input;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Base;

// ReSharper disable once CheckNamespace
namespace NORVOTRO.ViewModel
{
    public class ConfirmDialogViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        #region Fields
        private string _message;
        private string _itemDesc;
        private string _comment;
        private bool _getComment;
        #endregion
        #region Properties

        /// <summary>
        /// Takes a bool, unlike the other dialogs here: true means confirmed and false means
        /// closed.
        /// </summary>
        public Action<bool> CloseCallback { get; set; }


        /// <summary>
        /// Message, ItemDesc, Comment and GetComment raise change notifications on every set, even
        /// when the value is unchanged.
        /// </summary>
        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                NotifyPropertyChanged("Message");
            }
        }
        public string ItemDesc
        {
            get { return _itemDesc; }
            set
            {
                _itemDesc = value;
                NotifyPropertyChanged("ItemDesc");
            }
        }
        public string Comment
        {
            get { return _comment; }
            set
            {
                _comment = value;
                NotifyPropertyChanged("Comment");
            }
        }
        public bool GetComment
        {
            get { return _getComment; }
            set
            {
                _getComment = value;
                NotifyPropertyChanged("GetComment");
            }
        }

        public bool IsClosing { get; private set; }
        
        #endregion

        #region CloseCommand

        /// <summary>
        /// Invokes whatever is defined in the CloseCallback when Executed
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                // Closing sets IsClosing before the callback runs; confirming leaves it false.
                return GetCommand("CloseCommand",
                                    _ =>
                                    {
                                        IsClosing = true;
                                        if (CloseCallback != null)
                                        {
                                            CloseCallback(false);
                                            
                                        }
                                    },
                                    _ => true);
            }
        }
        #endregion


        #region SaveCommand

        public ICommand SaveCommand
        {
            get
            {
                // Always enabled, so confirming does not depend on Comment being filled in, even
                // when GetComment is true.
                return GetCommand("SaveCommand",
                    _ =>
                    {
                        if (CloseCallback != null)
                        {
                            CloseCallback(true);
                            
                        }
                    },
                    _ => true);
            }
        }


        #endregion
    }
}
