/*
 * Collects the reason for deleting an item in a dialog. The three reason check boxes act as one
 * exclusive group: checking one clears the other two and records a one-letter DeleteType code.
 * SaveCommand reports "Delete" to CloseCallback, and CloseCommand reports null after setting
 * IsClosing, so the caller reads DeleteType and OtherReason from the view model itself.
 */
using System;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using System.Windows.Input;

// ReSharper disable once CheckNamespace
namespace NORVOTRO.ViewModel
{
    public class CarePlanDeleteViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {

        private bool _duplicateIsChecked;
        private bool _enteredInErrorIsChecked;
        private bool _otherIsChecked;

        /// <summary>
        /// Holds "D", "E" or "O" for the reason checked last. It stays "" until a box is checked
        /// and is not cleared when a box is unchecked.
        /// </summary>
        public string DeleteType;

        public CarePlanDeleteViewModel()
        {
            OtherReason = "";
            DeleteType = "";
            QueryText = "Reason for deleting ";
            // LogicalDelete starts true, so a reason is required before saving unless the caller
            // turns it off.
            LogicalDelete = true;
        }

        public Action<string> CloseCallback { get; set; }

        public string QueryText { get; set; }

        public bool LogicalDelete { get; set; }

        public string ItemText { get; set; }

        public string OtherReason { get; set; }

        public bool DuplicateIsChecked
        {
            get { return _duplicateIsChecked; }

            set
            {
                _duplicateIsChecked = value;
                // Clearing the other boxes calls their setters with false; those calls do not
                // cascade further and only raise their own change notifications.
                if (_duplicateIsChecked)
                {
                    EnteredInErrorIsChecked = false;
                    OtherIsChecked = false;
                    DeleteType = "D";
                }
                NotifyPropertyChanged("DuplicateIsChecked");
            }
        }

        public bool EnteredInErrorIsChecked
        {
            get { return _enteredInErrorIsChecked; }

            set
            {
                _enteredInErrorIsChecked = value;
                // Same exclusion as the Duplicate box, recording "E" as the code.
                if (_enteredInErrorIsChecked)
                {
                    DuplicateIsChecked = false;
                    OtherIsChecked = false;
                    DeleteType = "E";
                }

                NotifyPropertyChanged("EnteredInErrorIsChecked");
            }
        }

        public bool OtherIsChecked
        {
            get { return _otherIsChecked; }

            set
            {
                _otherIsChecked = value;
                // Checking Other records "O", but saving also needs OtherReason to be non-empty.
                if (_otherIsChecked)
                {
                    DuplicateIsChecked = false;
                    EnteredInErrorIsChecked = false;
                    DeleteType = "O";
                }
                NotifyPropertyChanged("OtherIsChecked");
            }
        }

        public bool IsClosing { get; private set; }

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

        public ICommand SaveCommand
        {
            get
            {
                // Because && binds tighter than ||, saving is allowed when LogicalDelete is false,
                // when Duplicate or Entered in error is checked, or when Other is checked together
                // with a non-empty OtherReason. The callback gets the fixed string "Delete", not
                // the reason.
                return GetCommand("SaveCommand",
                    _ =>
                                  {
                                      if (CloseCallback != null)
                                      {
                                          CloseCallback("Delete");
                                      }
                                  },
                    _ => ((!LogicalDelete) || (_duplicateIsChecked || _enteredInErrorIsChecked || _otherIsChecked && OtherReason.Length > 0) || (!LogicalDelete) )
                                    );
            }
        }
    }
}
