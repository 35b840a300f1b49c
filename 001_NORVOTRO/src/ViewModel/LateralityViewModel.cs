/*
 * Lets the user choose a laterality and returns it to the caller as a string. Each of the four
 * choice commands overwrites Laterality with a fixed value, and Laterality raises no change
 * notification. Unspecified is stored as a single space: that enables save, since its length is
 * one, yet it is trimmed to an empty string on return. Close reports null, so the caller can tell
 * a cancel (null) from unspecified ("").
 */
using System;
 using System.Windows.Input;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
namespace NORVOTRO.ViewModel
{
    public class LateralityViewModel : BaseViewModel, ICloseCommandProvider
    {
        #region Public Members
        /// <summary>
        /// Receives null on cancel, or the trimmed Laterality on save.
        /// </summary>
        public Action<string> CloseCallback { get; set; }

        public string Laterality { get; set; }
        #endregion


        #region ViewModel

        public LateralityViewModel()
        {
            // Starting with an empty string keeps save disabled until a choice is made. Laterality
            // must not be null, because both canExecute and save read it.
            Laterality = "";
        }
        #endregion

        #region Commands
        public ICommand LateralityLeftCommand
        {
            get
            {
                return GetCommand(
                   value: cp =>
                   {
                       // The stored value is a fixed pipe-separated pair and is passed on
                       // unchanged apart from trimming.
                       Laterality = "272741003|7771000";
                   },
                   canExecute: cp => true);
            }
        }

        public ICommand LateralityRightCommand
        {
            get
            {
                return GetCommand(
                  value: cp =>
                  {
                      Laterality = "272741003|24028007";
                  },
                  canExecute: cp => true);
            }
        }

        public ICommand LateralityBilateralCommand
        {
            get
            {
                return GetCommand(
                    value: cp =>
                    {
                        Laterality = "272741003|51440002";
                    },
                    canExecute: cp => true);
            }
        }

        public ICommand LateralityUnspecifiedCommand
        {
            get
            {
                return GetCommand(
                   value: cp =>
                   {
                       // A space rather than an empty string, so that canExecute's Length > 0
                       // check passes for this choice.
                       Laterality = " ";
                   },
                   canExecute: cp => true);
            }
        }

        public bool IsClosing { get; private set; }
        public ICommand CloseCommand
        {
            get
            {
                return GetCommand(
                    value: _ =>
                    {
                        IsClosing = true;
                        if (CloseCallback != null)
                        {
                            CloseCallback(null);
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
                      
                        if (CloseCallback != null)
                        {
                            // Trim turns the unspecified space into "" and leaves the coded values
                            // as they are.
                            CloseCallback(Laterality.Trim());
                        }
                    },
                    canExecute: _ => Laterality.Length > 0);
            }
        }

        #endregion
    }
}
