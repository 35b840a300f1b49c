/*
 * Backs a confirmation dialog: it holds a message, an item description, an optional comment and a
 * flag for whether a comment is wanted, and each setter raises a change notification so a bound
 * view refreshes. The dialog ends only through CloseCallback. CloseCommand sets IsClosing and then
 * passes false. SaveCommand passes true and leaves IsClosing as it was. If no callback has been
 * assigned, closing only sets the flag and saving does nothing.
 */
using System;
using System.Windows.Input;
using System.Windows;

using NORVOTRO.Base;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Interface.ViewModel;

using NORVOTRO.View.PickList;

namespace NORVOTRO.ViewModel
{
    //=========================================================================
    public class ConfirmDialogViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        #region Data Members
         //---------------------------------------------------------------------
        private string _message;

         //---------------------------------------------------------------------
        private string _itemDesc;

        private string _comment;

        /// <summary>
        /// Backs GetComment. This class only stores and announces the value and never reads it to
        /// change its own behaviour.
        /// </summary>
        private bool _getComment;
        #endregion

        #region Public Members

        /// <summary>
        /// The caller must assign this before the commands run. It receives false for a cancel and
        /// true for a confirm.
        /// </summary>
        public Action<bool> CloseCallback { get; set; }

        public string Message
        {
            get 
            {
                return _message; 
            }

            set
            {
                _message = value;
                NotifyPropertyChanged("Message");
            }
        }

        public string ItemDesc
        {
            get
            {
                return _itemDesc;
            }

            set
            {
                _itemDesc = value;
                NotifyPropertyChanged("ItemDesc");
            }
        }


        public string Comment
        {
            get
            {
                return _comment;
            }

            set
            {
                _comment = value;
                NotifyPropertyChanged("Comment");
            }
        }

        public bool GetComment
        {
            get
            {
                return _getComment;
            }

            set
            {
                _getComment = value;
                NotifyPropertyChanged("GetComment");
            }
        }

        #endregion Public Members

        //---------------------------------------------------------------------
        #region Commands

        public bool IsClosing { get; private set; }

        /// <summary>
        /// Gets the close command.
        /// </summary>
        /// <value>The close command.</value>
        public ICommand CloseCommand
        {
            get
            {
                return GetCommand(
                    value: _ =>
                    {
                        // The flag is set before the callback runs, so any code reached from the
                        // callback already sees the dialog as closing.
                        IsClosing = true;
                        if (CloseCallback != null)
                        {
                            CloseCallback(false);
                        }
                    },
                    canExecute: _ => true);
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                return GetCommand(
                    value: _ =>
                    {
                        // Saving does not touch IsClosing, so after a confirm it stays false. That
                        // lets a reader of the flag tell a cancel from a confirm.
                        if (CloseCallback != null)
                        {
                            CloseCallback(true);
                        }
                    },
                    canExecute: _ => true);
            }
        }

        #endregion Commands
      }

    //-------------------------------------------------------------------------
}
