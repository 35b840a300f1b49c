/*
 * Wraps a PharmacyModel for binding. Its pass-through properties write to the model and raise a
 * change notification for their own name. Read-only texts are built from those fields: DisplayText
 * is the sort key of the search list and FullAddress is a comma-separated address. ServiceLevels
 * is built lazily from the model's flags, and Clone copies another wrapper's model into this one.
 */
using System.Collections.Generic;
using System.Linq;
using sydeLor.Model.Medications;
using sydeLor.Service.Medications;
using ViewModelBase = CDACommon.ViewModel.BaseViewModel;

namespace sydeLor.ViewModel.Medications
{
    public class PharmacyViewModel : ViewModelBase
    {
        public PharmacyViewModel(PharmacyModel pharmacy)
        {
            Pharmacy = pharmacy;
        }

        public PharmacyViewModel(string mString)
        {
            Pharmacy = new PharmacyModel(mString);
        }

        public PharmacyViewModel(string ien, string storeName)
        {
            Pharmacy = new PharmacyModel(ien, storeName);
        }

        /// <summary>
        /// The initializer runs before each constructor body, and every constructor then replaces
        /// it with its own model.
        /// </summary>
        private PharmacyModel _pharmacy = new PharmacyModel();
        public PharmacyModel Pharmacy
        {
            get
            {
                return _pharmacy;
            }
            set
            {
                _pharmacy = value;
                _serviceLevels = null;
                NotifyPropertyChanged("Pharmacy");
            }
        }

        /// <summary>
        /// Computed once for all instances; the enum values are reversed, so service levels are
        /// listed in reverse of their declaration order.
        /// </summary>
        private static readonly IEnumerable<PharmacyModel.ServiceLevel> AllServiceLevels = System.Enum.GetValues(typeof(PharmacyModel.ServiceLevel)).Cast<PharmacyModel.ServiceLevel>().Reverse();
        private string _serviceLevels;
        public string ServiceLevels
        {
            get
            {
                // Built on first read and cached in _serviceLevels for later reads, until the
                // model is replaced or cloned.
                if (_serviceLevels == null && Pharmacy != null)
                {
                    var strings = AllServiceLevels
                        .Where(sl => Pharmacy.HasServiceLevel(sl))
                        .Select(sl => sl == PharmacyModel.ServiceLevel.NewRx ? "New Rx" : "" + sl).ToArray();
                    _serviceLevels = string.Join(", ", strings);
                }

                return _serviceLevels;
            }
        }

        /// <summary>
        /// Joins the store name, address, city, state and ZIP code with single spaces, adding no
        /// separator while the text so far is empty. For example, "S", "A", "B", "C", "D" give "S A
        /// B C D".
        /// </summary>
        public string DisplayText
        {
            get
            {
                string text = StoreName;
                text = text + (string.IsNullOrEmpty(text) ? "" : " ") + Address;
                text = text + (string.IsNullOrEmpty(text) ? "" : " ") + City;
                text = text + (string.IsNullOrEmpty(text) ? "" : " ") + State;
                text = text + (string.IsNullOrEmpty(text) ? "" : " ") + Zip;
                return text;
            }
        }

        /// <summary>
        /// Uses commas after the address and city and a space before the ZIP code, so "A", "B",
        /// "C", "D" give "A, B, C D".
        /// </summary>
        public string FullAddress
        {
            get
            {
                string text = Address;
                text = text + (string.IsNullOrEmpty(text) ? "" : ", ") + City;
                text = text + (string.IsNullOrEmpty(text) ? "" : ", ") + State;
                text = text + (string.IsNullOrEmpty(text) ? "" : " ") + Zip;
                return text;
            }
        }

        public string IEN
        {
            get { return Pharmacy.IEN; }
            set
            {
                Pharmacy.IEN = value;
                NotifyPropertyChanged("IEN");
            }
        }
        public string StoreName
        {
            get { return Pharmacy.StoreName; }
            set
            {
                Pharmacy.StoreName = value;
                NotifyPropertyChanged("StoreName");
            }
        }
        public string Address
        {
            get { return Pharmacy.Address; }
            set
            {
                Pharmacy.Address = value;
                NotifyPropertyChanged("Address");
            }
        }
        public string City
        {
            get { return Pharmacy.City; }
            set
            {
                Pharmacy.City = value;
                NotifyPropertyChanged("City");
            }
        }
        public string State
        {
            get { return Pharmacy.State; }
            set
            {
                Pharmacy.State = value;
                NotifyPropertyChanged("State");
            }
        }
        public string Zip
        {
            get { return Pharmacy.Zip; }
            set
            {
                Pharmacy.Zip = value;
                NotifyPropertyChanged("Zip");
            }
        }
        public string Type
        {
            get { return Pharmacy.Type; }
            set
            {
                Pharmacy.Type = value;
                NotifyPropertyChanged("Type");
            }
        }
        public string Distance
        {
            get { return Pharmacy.Distance; }
            set
            {
                Pharmacy.Distance = value;
                NotifyPropertyChanged("Distance");
            }
        }

        public string PPhone
        {
            // Both read and write pass through PhoneToString with "." as the separator, so the
            // model stores the formatted form.
            get { return MedsOrderValidation.PhoneToString(Pharmacy.PPhone, "."); }
            set
            {
                Pharmacy.PPhone = MedsOrderValidation.PhoneToString(value, ".");
                NotifyPropertyChanged("PPhone");
            }
        }
        public string PFax
        {
            get { return MedsOrderValidation.PhoneToString(Pharmacy.PFax, "."); }
            set
            {
                Pharmacy.PFax = MedsOrderValidation.PhoneToString(value, ".");
                NotifyPropertyChanged("PFax");
            }
        }

        /// <summary>
        /// Copies the source's model into this wrapper's own model instead of sharing it. A source
        /// without a model leaves this wrapper with a new empty one. The copy raises no
        /// notifications for the pass-through properties.
        /// </summary>
        public void Clone(PharmacyViewModel source)
        {
            if (source.Pharmacy == null)
                Pharmacy = new PharmacyModel();
            else
            {
                if (Pharmacy == null)
                    Pharmacy = new PharmacyModel();
                Pharmacy.Clone(source.Pharmacy);
                _serviceLevels = null;
            }
        }
    }
}
