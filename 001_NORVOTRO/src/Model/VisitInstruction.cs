/*
 * Models one visit instruction or OB note for WPF binding: EnteredDate is a dependency property,
 * and the other values raise PropertyChanged. The signing state lives in Status and StatusName,
 * which the IsSigned, IsLocked and SignedDate setters rewrite, so the order in which these are set
 * decides the final status. The ISignable members build the group name, id and text from the
 * instruction type, the ids and the text, and Clone gives an editable copy.
 */
namespace NORVOTRO.Model {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Windows;
    using MSC.VC.Common;
    using NORVOTRO.Util;

    [ComVisible (false)]
    public class VisitInstruction : DependencyObject, INotifyPropertyChanged, ISignable {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The default date is read from the session once, when the type is first initialized, and
        /// then serves every instance that never sets EnteredDate.
        /// </summary>
        public static readonly DependencyProperty EnteredDateProperty = DependencyProperty.Register (
            "EnteredDate", typeof (DateTime), typeof (VisitInstruction), new PropertyMetadata (VCInit.VCSession().HostDateTime.Date));

        protected virtual void NotifyPropertyChanged (String propertyName) {
            PropertyChanged?.Invoke (this, new PropertyChangedEventArgs (propertyName));
        }

        /// <summary>
        /// The parameterless form makes a visit instruction.
        /// </summary>
        public VisitInstruction () : this (InstructionType.VisitIns) {
        }

        /// <summary>One class holds visit instructions and OB notes: type says which.</summary>
        public VisitInstruction (InstructionType type) {
            InstructionType = type;
        }

        public InstructionType InstructionType { get; }

        /// <summary>Whether the item is marked for deletion when the POVs are saved.</summary>
        public DeleteManager.DeleteStatus VIStatus { get; set; }

        /// <summary>1 once the item is deleted (entered in error), else 0.</summary>
        public int Deleted { get; set; }

        public string Text => Texts.Value;

        /// <summary>What the item is, as messages name it: its text.</summary>
        public string Domain => Texts.Value;

        /// <summary>
        /// Returns a new StringId on each read, so changes made to it do not reach ProviderName or
        /// ProviderIEN.
        /// </summary>
        public StringId Provider => new StringId (ProviderName, ProviderIEN);

        /// <summary>The entered date in local time.</summary>
        public DateTime DateLocalize => EnteredDate.ToLocalTime ();

        /// <summary>The entered day, which groups the items of one day.</summary>
        public DateTime DateCreated => EnteredDate.Date;

        /// <summary>Whether the user may delete the item (the server decides: BGOVVI OKDEL).</summary>
        public bool UserCanDelete => Repository.ProblemRepos.ProviderCanDelete (InstructionType.VisitIns, IEN, CDACommon.VueCentric.Context.User.Handle);

        /// <summary>An unsigned item the user entered can be signed.</summary>
        public bool CanSign () {
            // Both conditions must hold, so a signed item, or one entered by another provider,
            // returns false.
            return IsUnSigned && ProviderIEN == CDACommon.VueCentric.Context.User.Handle;
        }

        public string SignatureGroupName => InstructionType == InstructionType.OBNote ? "OB Note" : "Visit Instruction";

        /// <summary>
        /// Joins the two ids: ProblemIEN 12 and IEN 345 give "12|345".
        /// </summary>
        public string SignatureUID => ProblemIEN + "|" + IEN;

        public string SignatureText => Texts.Value.MaxStr (80);

        /// <summary>
        /// Chooses the OB note groups for OBNote and the visit instruction groups for every other
        /// type.
        /// </summary>
        public IEnumerable<int> SignatureGroups => InstructionType == InstructionType.OBNote ? Util.Const.SigGroups.ObNote : Util.Const.SigGroups.VisitInstruction;

        public VisitInstruction Clone () {
            // Texts is copied into a new field, so editing the clone leaves this one alone.
            // ContextVisit is shared, not copied. Status and StatusName are copied after IsLocked
            // and SignedDate, whose setters rewrite them, so a locked status is kept.
            var i = new VisitInstruction (InstructionType) {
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
                Status = Status,
                StatusName = StatusName,
                VisitCategory = VisitCategory,
                VisitDate = VisitDate,
                VisitIEN = VisitIEN,
                Texts = new WordProcessingField { Value = Texts.Value }
            };
            return i;
        }

        public DateTime EnteredDate
        {
            // Reads and writes go through the dependency property system, so bindings on
            // EnteredDate see each change.
            get { return (DateTime)GetValue(EnteredDateProperty); }
            set { SetValue(EnteredDateProperty, value); }
        }

        public long IEN { get; set; }

        public long ProblemIEN { get; set; }

        public DateTime VisitDate { get; set; }

        /// <summary>
        /// Puts the current culture's short date form after the fixed prefix.
        /// </summary>
        public string VisitDateStr { get { return "Visit Date: " + VisitDate.ToShortDateString (); } }

        public string Facility { get; set; }

        public long ProviderIEN { get; set; }

        public string Location { get; set; }

        public bool IsSelected { get; set; }

        public long VisitIEN { get; set; }

        public VisitContext ContextVisit { get; set; }

        public string VisitCategory { get; set; }

        /// <summary>
        /// Setting true forces Status "L". Setting false leaves Status as it was, so "L" is
        /// replaced only by a later IsSigned or SignedDate write.
        /// </summary>
        public bool IsLocked {
            get { return _isLocked; }
            set {
                _isLocked = value;
                if (_isLocked) {
                    Status = "L";
                    StatusName = "Locked";
                }
                NotifyPropertyChanged ("IsLocked");
            }
        }

        public string ProviderName { get; set; }

        public bool IsUnSigned { get { return !IsSigned; } }

        /// <summary>
        /// Always overwrites Status with "S" or "U", even on a locked item. IsUnSigned raises no
        /// notice of its own.
        /// </summary>
        public bool IsSigned {
            get { return _isSigned; }
            set {
                _isSigned = value;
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

        /// <summary>
        /// DateTime.MinValue means unsigned: any other date marks the item signed, and setting
        /// MinValue turns a signed item back to Status "U".
        /// </summary>
        public DateTime SignedDate {
            get { return _signedDate; }
            set {
                _signedDate = value;
                IsSigned = _signedDate != DateTime.MinValue;
                NotifyPropertyChanged ("SignedDate");
            }
        }

        /// <summary>
        /// A new item starts unsigned, which matches _isSigned being false.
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

        /// <summary>
        /// Text, Domain, SignatureText and Clone all read Texts.Value, so Texts must not be set to
        /// null.
        /// </summary>
        private WordProcessingField _texts = new WordProcessingField ();

        private DateTime _signedDate;
        private bool _isLocked;
        private bool _isSigned;
        /// <summary>
        /// Replacing the field notifies Texts, but changing Value on the current field raises
        /// nothing.
        /// </summary>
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
