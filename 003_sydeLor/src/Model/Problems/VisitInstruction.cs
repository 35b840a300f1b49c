/*
 * A single visit instruction, made a DependencyObject so EnteredDate can take part in WPF binding.
 * Its signed, locked and unsigned status comes from SignedDate and IsLocked. Whether it can be
 * edited depends on the VisitContext it points to. Clone copies every field except RowID and
 * IsSaved, which return to their defaults in the copy. Texts and ContextVisit are assigned to the
 * copy by reference.
 */
using System;
using System.Windows;

using CDACommon.VueCentric;
using NORVOTRO.Model;

namespace sydeLor.Model.Problems
{
    public class VisitInstruction : DependencyObject, ICloneable
    {
        #region Dependency Properties

        /// <summary>
        /// The default is evaluated once, when the static field is initialized. So every
        /// instruction defaults to the host date seen on first use of the type, and Context.Session
        /// must exist at that point.
        /// </summary>
        public static readonly DependencyProperty EnteredDateProperty =
            DependencyProperty.Register("EnteredDate", typeof(DateTime), typeof(VisitInstruction),
            new PropertyMetadata(Context.Session.HostDateTime.Date));

        #endregion Dependency Properties

        #region Properties

        /// <summary>
        /// Each instance starts with its own WordProcessingField, so Texts is not null unless a
        /// caller assigns null.
        /// </summary>
        private WordProcessingField _texts = new WordProcessingField();

        public object Clone()
        {
            var instruction = new VisitInstruction
                              {
                                  IEN = this.IEN,
                                  ContextVisit = this.ContextVisit,
                                  EnteredDate = this.EnteredDate,
                                  Facility = this.Facility,
                                  IsLocked = this.IsLocked,
                                  IsSelected = this.IsSelected,
                                  Location = this.Location,
                                  PatientIEN = this.PatientIEN,
                                  ProblemIEN = this.ProblemIEN,
                                  ProviderIEN = this.ProviderIEN,
                                  ProviderName = this.ProviderName,
                                  SignedDate = this.SignedDate,
                                  Texts = this.Texts,
                                  VisitCategory = this.VisitCategory,
                                  VisitDate = this.VisitDate,
                                  VisitIEN = this.VisitIEN
                              };
            return instruction;
        }

        public VisitContext ContextVisit { get; set; }

        public DateTime EnteredDate
        {
            get { return (DateTime)this.GetValue(EnteredDateProperty); }
            set { this.SetValue(EnteredDateProperty, value); }
        }

        //Just using location name for now
        public string Facility { get; set; }

        public string IEN { get; set; }

        public bool IsLocked { get; set; }

        public bool IsNotEditable
        {
            get
            {
                // With no ContextVisit the instruction is always reported as editable.
                bool ret = false;
                if (this.ContextVisit != null)
                {
                    // It becomes read-only when it is locked or belongs to a different visit than
                    // the current selection. For example, VisitIEN "5" against a selected visit
                    // IEN "7" gives true.
                    if (this.IsLocked || this.ContextVisit.Visit.IEN.ToString() != this.VisitIEN) ret = true;
                }
                return ret;
            }
        }

        public bool IsSaved { get; set; }

        public bool IsSelected { get; set; }

        public bool IsSigned
        {
            // DateTime.MinValue, the default of a new instance, means not signed. Any other date
            // counts as a signature.
            get { return SignedDate != DateTime.MinValue; }
        }

        public bool IsUnSigned
        {
            get { return !this.IsSigned; }
        }

        public string Location { get; set; }

        public string PatientIEN { get; set; }

        public string ProblemIEN { get; set; }

        public string ProviderIEN { get; set; }

        public string ProviderName { get; set; }

        public int RowID { get; set; }

        public DateTime SignedDate { get; set; }

        public string Status
        {
            get
            {
                // Signing takes precedence: an instruction that is both signed and locked reports
                // "S". One that is neither signed nor locked reports "U".
                if (this.IsSigned) return "S";
                if (this.IsLocked) return "L";
                if (this.IsUnSigned) return "U";

                return "Unk";
            }
        }

        public string StatusName
        {
            get
            {
                // Maps each one-letter code from Status to a display word. For example, "L" gives
                // "Locked".
                if (Status == "S")
                    return "Signed";
                
                if (Status == "L")
                    return "Locked";
                
                if (Status == "U")
                    return "Unsigned";
                
                return "Unknown";
            }
        }

        public WordProcessingField Texts
        {
            get { return this._texts; }
            set { _texts = value; }
        }

        public string VisitCategory { get; set; }

        public DateTime VisitDate { get; set; }

        public string VisitIEN { get; set; }

        #endregion Properties
    }
}
