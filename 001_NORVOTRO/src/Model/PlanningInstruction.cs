/*
 * Represents a care plan instruction or goal note on a problem, with its text, author, dates,
 * record status and signature state. Setters keep paired values in step: RecStatus sets
 * RecStatusName, SignedDate sets IsSigned, IsSigned sets Status and StatusName, and IType sets
 * TypeCh. Change notifications go through BaseModel. The ISignable members expose what a signing
 * step needs: group name, a problem|item UID, text and signature groups. Clone gives an unsigned
 * copy that carries the same content.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NORVOTRO.Base;
using MSC.VC.Common;
using NORVOTRO.Util;
namespace NORVOTRO.Model
{
    [ComVisible(false)]
    public class PlanningInstruction : BaseModel, ISignable
    {
        
        /// <summary>
        /// The object initializer runs after the constructor, so EnteredDate from the source
        /// replaces the constructor's host date. Sign state is not carried over: IsSigned and
        /// SignedDate keep their defaults, Status stays "U" and StatusName is "Unsigned". Texts
        /// gets a new WordProcessingField holding the same Value, so editing the copy's text object
        /// leaves the source untouched.
        /// </summary>
        public PlanningInstruction Clone()
        {
            var pi = new PlanningInstruction
            {
                EnteredDate = EnteredDate,
                Comments = Comments,
                EnteredByIEN = EnteredByIEN,
                Author = Author,
                IEN = IEN,
                ProblemIEN = ProblemIEN,
                PatientIEN = PatientIEN,
                ProviderIEN = ProviderIEN,
                RecStatus = RecStatus,
                StatusName = "Unsigned",
                StatusIEN = StatusIEN,
                Event = Event,
                Texts = new WordProcessingField { Value = Texts.Value }
            };
            return pi;
        }


        /// <summary>
        /// Defaults describe a new, unsigned record: empty RecStatus (so IsActive is true) named
        /// "Unknown", and Status "U" named "Unsigned".
        /// </summary>
        private string _recStatus = "";
        private string _recStatusName = "Unknown";
        private string _status = "U";
        private string _statusName = "Unsigned";
        private bool _isSigned;
        private DateTime _signedDate;
        private WordProcessingField _texts = new WordProcessingField();
        private InstructionType _iType;

        public string Comments { get; set; }
        public long EnteredByIEN { get; set; }
        public string Author { get; set; }
        public DateTime EnteredDate { get; set; }
        public DateTime Event { get; set; }
        public long IEN { get; set; }
        public bool IsActive
        {
            get
            {
                // Empty, null or "A" in any letter case counts as active.
                return string.IsNullOrEmpty(RecStatus) || RecStatus.ToUpper() == "A";
            }
        }
        public bool IsSigned
        {
            get
            {
                return _isSigned;
            }
            set
            {
                _isSigned = value;
                // Status and StatusName are rewritten on every assignment, so they always match
                // IsSigned. Setting Status directly does not change IsSigned.
                if (_isSigned)
                {
                    Status = "S";
                    StatusName = "Signed";
                }
                else
                {
                    Status = "U";
                    StatusName = "Unsigned";
                }
                NotifyPropertyChanged("IsSigned");
            }
        }
        public bool IsUnSigned
        {
            get
            {
                return !IsSigned;
            }
        }
        public long PatientIEN { get; set; }
        public long ProblemIEN { get; set; }
        public long ProviderIEN { get; set; }
        public DateTime SignedDate
        {
            get
            {
                return _signedDate;
            }
            set
            {
                _signedDate = value;
                // DateTime.MinValue marks "not signed". Setting it clears IsSigned and resets
                // Status to "U", and any other date marks the item signed. The IsSigned
                // notification fires before SignedDate's.
                IsSigned = _signedDate != DateTime.MinValue;
                NotifyPropertyChanged("SignedDate");
            }
        }
        public string RecStatus
        {
            get
            {
                return _recStatus;
            }
            set
            {
                // The name is chosen before the code is stored. Only exact uppercase codes match,
                // so "a", "" or null all give "Unknown", even though IsActive treats "a" and "" as
                // active.
                switch (value)
                {
                    case "A": RecStatusName = "Active"; break;
                    case "I": RecStatusName = "Inactive"; break;
                    case "E": RecStatusName = "Entered in Error"; break;
                    case "R": RecStatusName = "Replaced"; break;
                    case "M": RecStatusName = "MET"; break;
                    default: RecStatusName = "Unknown"; break;
                }
                _recStatus = value;
                NotifyPropertyChanged("RecStatus");
            }
        }
        public string RecStatusName
        {
            get
            {
                return _recStatusName;
            }
            set
            {
                _recStatusName = value;
                NotifyPropertyChanged("RecStatusName");
            }
        }
        public long StatusIEN { get; set; }
        public string Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                NotifyPropertyChanged("Status");
            }
        }
        public string StatusName
        {
            get
            {
                return _statusName;
            }
            set
            {
                _statusName = value;
                NotifyPropertyChanged("StatusName");
            }
        }
        public WordProcessingField Texts
        {
            get
            {
                return _texts;
            }
            set
            {
                _texts = value;
                NotifyPropertyChanged("Texts");
            }
        }
        public InstructionType IType
        {
            get
            {
                return _iType;
            }
            set
            {
                _iType = value;
                // Only CarePlan maps to "C"; every other type maps to "G". TypeCh can still be set
                // on its own, and this setter raises no notification.
                TypeCh = value == InstructionType.CarePlan ? "C" : "G";
            }
        }
        public string TypeCh { get; set; }

        /// <summary>Whether the item is marked for deletion when the POVs are saved.</summary>
        public DeleteManager.DeleteStatus IPStatus { get; set; }

        /// <summary>What the item is, as messages name it: its text.</summary>
        public string Domain => Texts.Value;

        /// <summary>
        /// A new StringId is built on each read from Author and ProviderIEN, so changes to it are
        /// not kept.
        /// </summary>
        public StringId Provider => new StringId(Author, ProviderIEN);

        /// <summary>The entered date in local time.</summary>
        public DateTime DateLocalize => EnteredDate.ToLocalTime();

        /// <summary>The entered day, which groups the items of one day.</summary>
        public DateTime DateCreated => EnteredDate.Date;

        /// <summary>The entered day as a FileMan date.</summary>
        public string ItemDate => DateFunctions.DateToFMDateStr(DateCreated);

        /// <summary>Whether the user may delete the item (the server decides: BGOCPLAN OKDEL).</summary>
        public bool UserCanDelete => Model.Repository.ProblemRepos.ProviderCanDelete(IType, IEN, CDACommon.VueCentric.Context.User.Handle);

        /// <summary>An unsigned item the user entered can be signed.</summary>
        public bool CanSign()
        {
            // The check compares ProviderIEN, not EnteredByIEN, with the current user's handle.
            return IsUnSigned && ProviderIEN == CDACommon.VueCentric.Context.User.Handle;
        }

        public string SignatureGroupName => IType == InstructionType.CarePlan ? "Care Plan Instruction" : "Goal Note";

        /// <summary>
        /// Example: ProblemIEN 12 and IEN 345 give "12|345".
        /// </summary>
        public string SignatureUID => ProblemIEN + "|" + IEN;

        public string SignatureText => Texts.Value.MaxStr(80);

        /// <summary>
        /// The same type test as SignatureGroupName: CarePlan takes the care plan groups, and every
        /// other type takes the goal note groups.
        /// </summary>
        public IEnumerable<int> SignatureGroups => IType == InstructionType.CarePlan ? Const.SigGroups.CarePlan : Const.SigGroups.GoalNote;

        public PlanningInstruction()
        {
            // EnteredDate starts at midnight of the session host's current date. The other values
            // take the field defaults above.
            EnteredDate = VCInit.VCSession().HostDateTime.Date;
        }
    }
}
