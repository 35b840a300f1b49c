/*
 * Backs the dialog that asks why a care plan entry is deleted. Three check boxes act as radio
 * buttons: checking one clears the other two through their setters and records a one-letter code
 * in DeleteType. Save reports "Delete" through CloseCallback and close reports null. When
 * LogicalDelete is set, Save is only enabled once a reason is chosen.
 */
using System;
using sydeLor.Model.Problems;
using System.Windows.Input;
using System.Windows;
using sydeLor.Globals;


namespace sydeLor.ViewModel.Problems
{
    public class CarePlanDeleteViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        private bool _duplicateIsChecked;
        private bool _enteredInErrorIsChecked;
        private bool _otherIsChecked;
        /// <summary>
        /// Holds "D", "E" or "O" for the last box checked. Unchecking a box does not clear it, so
        /// it stays empty only if no box was ever checked.
        /// </summary>
        public string DeleteType;

        public Action<string> CloseCallback { get; set; }

        public CarePlanDeleteViewModel()
            : base()
        {
            // Set to an empty string so the Save test can read OtherReason.Length without a null
            // check.
            OtherReason = "";
            DeleteType = "";
            QueryText = "Reason for deleting ";
            LogicalDelete = true;
        }

        public ProblemRecord Problem { get; set; }

        public string QueryText { get; set; }

        public bool LogicalDelete { get; set; }

        public string ItemText { get; set; }

        public string OtherReason { get; set; }

        public bool DuplicateIsChecked
        {
            get
            {
                return _duplicateIsChecked;
            }
            set
            {
                _duplicateIsChecked = value;
                if (_duplicateIsChecked == true)
                {
                    // Clearing the others goes through their setters, which skip their true branch
                    // for false, so the chain stops after one step and each box raises its own
                    // notification.
                    EnteredInErrorIsChecked = false;
                    OtherIsChecked = false;
                    DeleteType = "D";
                }
                NotifyPropertyChanged("DuplicateIsChecked");
            }
        }

        public bool EnteredInErrorIsChecked
        {
            get
            {
                return _enteredInErrorIsChecked;
            }
            set
            {
                _enteredInErrorIsChecked = value;
                if (_enteredInErrorIsChecked == true)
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
            get
            {
                return _otherIsChecked;
            }
            set
            {
                _otherIsChecked = value;
                if (_otherIsChecked == true)
                {
                    DuplicateIsChecked = false;
                    EnteredInErrorIsChecked = false;
                    DeleteType = "O";
                }
                NotifyPropertyChanged("OtherIsChecked");
            }
        }

        public bool IsClosing
        {
            get;
            private set;
        }

        public ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand",
                    _ =>
                    {
                        IsClosing = true;
                        if (CloseCallback != null)
                            CloseCallback(null);
                    },
                    _ => true);
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                // Enabled when LogicalDelete is false, or when Duplicate or Entered in Error is
                // checked, or when Other is checked with a non-empty reason. For example, Other
                // checked with OtherReason "" stays disabled until text is typed.
                return GetCommand("SaveCommand",
                    _ =>
                    {
                        if (CloseCallback != null)
                            CloseCallback("Delete");

                    },
                    _ => (LogicalDelete == true && (_duplicateIsChecked == true || _enteredInErrorIsChecked == true || (_otherIsChecked == true && OtherReason.Length > 0))) || LogicalDelete == false);
            }
        }

    }
}
