namespace NORVOTRO.Model {
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Windows;
    using MSC.VC.Common;

    /// <summary>
    /// An instruction attached to a visit. As a DependencyObject, it belongs to the thread that
    /// created it.
    /// </summary>
    [ComVisible (false)]
    public class VisitInstruction : DependencyObject, INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The default date is read from the session once, when the property is registered. Every
        /// later instance defaults to that same date.
        /// </summary>
        public static readonly DependencyProperty EnteredDateProperty = DependencyProperty.Register (
            "EnteredDate", typeof (DateTime), typeof (VisitInstruction), new PropertyMetadata (VCInit.VCSession().HostDateTime.Date));

        protected virtual void NotifyPropertyChanged (String propertyName) {
            PropertyChanged?.Invoke (this, new PropertyChangedEventArgs (propertyName));
        }

        public VisitInstruction Clone () {
            // Texts is copied into a new field, so editing the clone leaves this one alone.
            // ContextVisit is shared, not copied.
            var i = new VisitInstruction {
                ContextVisit = ContextVisit,
                EnteredDate = EnteredDate,
                Facility = Facility,
                IsLocked = IsLocked,
                IsSelected = IsSelected,
                Location = Location,
                PatientIEN = PatientIEN,
                IEN = IEN,
                ProblemIEN = ProblemIEN,
                ProviderIEN = ProviderIEN,
                ProviderName = ProviderName,
                SignedDate = SignedDate,
                VisitCategory = VisitCategory,
                VisitDate = VisitDate,
                VisitIEN = VisitIEN,
                Texts = new WordProcessingField { Value = Texts.Value }
            };
            return i;
        }

        public DateTime EnteredDate
        {
            get { return (DateTime)GetValue(EnteredDateProperty); }
            set { SetValue(EnteredDateProperty, value); }
        }

        public long IEN { get; set; }

        public long ProblemIEN { get; set; }

        public DateTime VisitDate { get; set; }

        /// <summary>
        /// Formatted with the current culture's short date pattern.
        /// </summary>
        public string VisitDateStr { get { return "Visit Date: " + VisitDate.ToShortDateString (); } }

        public string Facility { get; set; }

        public long ProviderIEN { get; set; }

        public string Location { get; set; }

        public bool IsSelected { get; set; }

        public long VisitIEN { get; set; }

        public VisitContext ContextVisit { get; set; }

        public string VisitCategory { get; set; }

        public bool IsLocked {
            get { return _isLocked; }
            set {
                _isLocked = value;
                // Locking sets status L. Unlocking leaves Status and StatusName as they were.
                if (_isLocked) {
                    Status = "L";
                    StatusName = "Locked";
                }
                NotifyPropertyChanged ("IsLocked");
            }
        }

        public string ProviderName { get; set; }

        public bool IsUnSigned { get { return !IsSigned; } }

        public bool IsSigned {
            get { return _isSigned; }
            set {
                _isSigned = value;
                // Every assignment overwrites Status and StatusName with S or U, including a prior
                // L.
                if (_isSigned) {
                    Status = "S";
                    StatusName = "Signed";
                }
                else {
                    Status = "U";
                    StatusName = "Unsigned";
                }
                NotifyPropertyChanged ("IsSigned");
            }
        }

        public DateTime SignedDate {
            get { return _signedDate; }
            set {
                _signedDate = value;
                // DateTime.MinValue means not signed. Any other date marks the instruction signed.
                IsSigned = _signedDate != DateTime.MinValue;
                NotifyPropertyChanged ("SignedDate");
            }
        }

        /// <summary>
        /// These defaults match an unsigned instruction.
        /// </summary>
        private string _status = "U";

        public string Status
        {
            get { return _status; }
            set
            {
                _status = value;
                NotifyPropertyChanged("Status");
            }
        }

        private string _statusName = "Unsigned";

        public string StatusName
        {
            get { return _statusName; }
            set
            {
                _statusName = value;
                NotifyPropertyChanged("StatusName");
            }
        }

        private WordProcessingField _texts = new WordProcessingField ();

        private DateTime _signedDate;
        private bool _isLocked;
        private bool _isSigned;
        public WordProcessingField Texts {
            get { return _texts; }
            set {
                _texts = value;
                NotifyPropertyChanged ("Texts");
            }
        }

        public long PatientIEN { get; set; }

        private bool _isCurrentVisit;
        public bool IsCurrentVisit {
            get { return _isCurrentVisit; }
            set {
                _isCurrentVisit = value;
                NotifyPropertyChanged ("IsCurrentVisit");
            }
        }
    }
}
