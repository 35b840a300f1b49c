/*
 * Holds one coded term shown as a selectable row: SNOMED descriptors, the mapped ICD code, usage
 * frequency, status and the laterality picked for it. Plain auto-properties carry loaded data and
 * raise no change notifications. The properties a view edits (Error, InUse, Laterality,
 * LateralityInfo, SetToPOV, IsSelected) call NotifyPropertyChanged from BaseViewModel. Laterality
 * follows LateralityInfo: assigning a record copies its concept ID into Laterality, and
 * deselecting the row resets that choice to a blank record.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NORVOTRO.Base;
namespace NORVOTRO.Model
{
    [ComVisible(false)]
    public class ItemRecord : BaseViewModel
    {

        public int IEN { get; set; }
        public string SNOMEDDesc { get; set; }
        public string SNOMEDDescID { get; set; }
        public string SNOMEDConceptID { get; set; }
        public string PreferredTerm { get; set; }
        public string Status { get; set; }
        public int Freq { get; set; }
        public string UserNarrative { get; set; }
        public string Rank { get; set; }
        public string Qualifiers { get; set; }
        public string Group { get; set; }
        public string MappedICD { get; set; }
        public bool RequireLaterality { get; set; }
        public string Error
        {
            get
            {
                return _error;
            }
            set
            {
                _error = value;
                NotifyPropertyChanged("Error");
            }
        }
        public bool InUse
        {
            get
            {
                return _inUse;
            }
            set
            {
                _inUse = value;
                NotifyPropertyChanged("InUse");
            }
        }
        public string Laterality
        {
            get
            {
                return _laterality;
            }
            set
            {
                _laterality = value;
                NotifyPropertyChanged("Laterality");
            }
        }

        public LateralityRecord LateralityInfo
        {
            get
            {
                // Created empty on first read, so this getter never returns null, including when
                // the IsSelected setter reads it.
                return _lateralityInfo ?? (_lateralityInfo = new LateralityRecord());
            }
            set
            {
                // Laterality is derived here. The new record's concept ID goes through the
                // Laterality setter, which raises its own notification before LateralityInfo's. A
                // null value throws on the next line, because its SNOMEDConceptID is read.
                _lateralityInfo = value;
                Laterality = _lateralityInfo.SNOMEDConceptID;
                NotifyPropertyChanged("LateralityInfo");
            }
        }

        public List<LateralityRecord> LateralityList
        {
            get
            {
                // Built once per instance on first read. It holds five choices in order: a blank
                // record, then the packed rows whose texts are Left, Right, Bilateral and
                // Unspecified, parsed by the LateralityRecord string constructor.
                return _lateralityList ?? (_lateralityList = new List<LateralityRecord>
                    {
                        new LateralityRecord(),
                        new LateralityRecord("272741003|7771000~Laterality|Left"),
                        new LateralityRecord("272741003|24028007~Laterality|Right"),
                        new LateralityRecord("272741003|51440002~Laterality|Bilateral"),
                        new LateralityRecord("|~Laterality|Unspecified")
                    });
            }
            set
            {
                _lateralityList = value;
            }
        }

        public bool SetToPOV
        {
            get
            {
                return _setToPOV;
            }
            set
            {
                _setToPOV = value;
                NotifyPropertyChanged("SetToPOV");
            }
        }
        
        public string Summary
        {
            get
            {
                // Example: Freq 3, MappedICD "A1", SNOMEDDesc "Desc", Status "Active" gives "( 3 )
                // A1  Desc   - Active"; an empty Status drops the suffix. A null Status would
                // throw on .Length. Summary raises no notification of its own when these parts
                // change.
                return string.Concat("( ", Freq, " ) ", MappedICD, "  ", SNOMEDDesc,
                (Status.Length > 0) ? "   - " + Status : "");
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                // Deselecting a row that has a laterality chosen replaces it with a blank record,
                // which through the LateralityInfo setter also empties Laterality. Selecting, or
                // deselecting with no laterality chosen, leaves both as they are.
                if (!value && LateralityInfo.SNOMEDConceptID.Length > 0)
                {
                    LateralityInfo = new LateralityRecord();
                }
                NotifyPropertyChanged("IsSelected");
            }
        }
        private List<LateralityRecord> _lateralityList;
        private bool _isSelected;

        /// <summary>
        /// Strings start empty rather than null, so Summary's Status check and string concatenation
        /// work on a fresh record. Error and Laterality go through their setters, so they also
        /// raise notifications.
        /// </summary>
        public ItemRecord()
        {
            SNOMEDDesc = "";
            SNOMEDDescID = "";
            SNOMEDConceptID = "";
            PreferredTerm = "";
            Status = "";
            Freq = 0;
            UserNarrative = "";
            Rank = "";
            Qualifiers = "";
            Group = "";
            MappedICD = "";
            Error = "";
            Laterality = "";
        }
        private bool _setToPOV;
        private bool _inUse;
        private string _error;
        private string _laterality;
        private LateralityRecord _lateralityInfo;
    }
}
