/*
 * Describes one pick list and the context it is tied to (record, location, clinic stop, provider,
 * provider class, owner), each held as a StringId. String pass-through properties expose each
 * StringId's Str and SIEN. A reader can then work with flat name/IEN pairs, and writes go back
 * into the same StringId objects. Only CanUseAsPOV raises a change notification.
 */
using System.Runtime.InteropServices;
using NORVOTRO.Base;
namespace NORVOTRO.Model
{
    [ComVisible(false)]
    public class PickListRecord : BaseModel
    {
        private bool _canUseAsPOV;


        public int Index { get; set; }
        public bool IsDefault { get; set; }
        public StringId Record { get; set; }
        public StringId HospitalLocation { get; set; }
        public StringId ClinicStop { get; set; }
        public StringId Provider { get; set; }
        public StringId ProviderClass { get; set; }
        public StringId Owner { get; set; }
        public string SNOMEDSubfile { get; set; }
        public string GroupDescriptor { get; set; }
        public bool PIP { get; set; }
        public bool Hide { get; set; }
        /// <summary>
        /// The only property here that notifies a bound view when it changes.
        /// </summary>
        public bool CanUseAsPOV
        {
            get
            {
                return _canUseAsPOV;
            }
            set
            {
                _canUseAsPOV = value;
                NotifyPropertyChanged("CanUseAsPOV");
            }
        }
        /// <summary>The names and numbers of the StringIds above, one by one (the reconciliation part reads a pick list row this way).</summary>
        public string PickListName { get => Record.Str; set => Record.Str = value; }
        /// <summary>
        /// These pass-throughs change the StringId object itself. If one instance is assigned to
        /// two properties or records, a write through either changes both. A StringId property set
        /// to null makes its pass-throughs throw.
        /// </summary>
        public string IEN { get => Record.SIEN; set => Record.SIEN = value; }
        public string HospitalName { get => HospitalLocation.Str; set => HospitalLocation.Str = value; }
        public string HospitalIEN { get => HospitalLocation.SIEN; set => HospitalLocation.SIEN = value; }
        public string ClinicStopName { get => ClinicStop.Str; set => ClinicStop.Str = value; }
        public string ClinicStopIEN { get => ClinicStop.SIEN; set => ClinicStop.SIEN = value; }
        public string ProviderName { get => Provider.Str; set => Provider.Str = value; }
        public string ProviderIEN { get => Provider.SIEN; set => Provider.SIEN = value; }
        public string OwnerName { get => Owner.Str; set => Owner.Str = value; }
        public string OwnerIEN { get => Owner.SIEN; set => Owner.SIEN = value; }
        public string ProviderClassName { get => ProviderClass.Str; set => ProviderClass.Str = value; }
        public string ProviderClassIEN { get => ProviderClass.SIEN; set => ProviderClass.SIEN = value; }

        /// <summary>
        /// Every StringId starts as an empty ("", 0) instance, so the pass-through properties work
        /// on a fresh record. Index, IsDefault, Hide and the two strings keep their type defaults.
        /// </summary>
        public PickListRecord()
        {
            Record = new StringId("", 0);
            HospitalLocation = new StringId("", 0);
            ClinicStop = new StringId("", 0);
            Provider = new StringId("", 0);
            Owner = new StringId("", 0);
            ProviderClass = new StringId("", 0);
            PIP = false;
            CanUseAsPOV = false;
        }
        
    }
}
