/*
 * Wraps a PharmacyModel as a bindable object: each property reads and writes the wrapped model and
 * raises a change notice, and DisplayText and FullAddress are composed from those fields on each
 * read. The search view model sorts its results by DisplayText and matches them by IEN and then
 * StoreName.
 */
using sydeLor.Model.Medications;

namespace sydeLor.ViewModel.Medications
{
    public class PharmacyViewModel : BaseViewModel
    {
        #region Properties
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

        public string Distance
        {
            get { return Pharmacy.Distance; }
            set
            {
                Pharmacy.Distance = value;
                NotifyPropertyChanged("Distance");
            }
        }

        public string DisplayText
        {
            get
            {
                string retVal = StoreName;
                // A separator is skipped only while the text so far is empty. For example, "Acme",
                // "1 Main", "Town", "ST", "12345" gives "Acme 1 Main Town ST 12345".
                retVal += (string.IsNullOrEmpty(retVal) ? "" : " ") + Address;
                retVal += (string.IsNullOrEmpty(retVal) ? "" : " ") + City;
                retVal += (string.IsNullOrEmpty(retVal) ? "" : " ") + State;
                retVal += (string.IsNullOrEmpty(retVal) ? "" : " ") + Zip;
                return retVal;
            }
        }

        public string FullAddress
        {
            get
            {
                string retVal = Address;
                // Address parts are joined with commas and the ZIP code with a space, so the same
                // values give "1 Main, Town, ST 12345".
                retVal += (string.IsNullOrEmpty(retVal) ? "" : ", ") + City;
                retVal += (string.IsNullOrEmpty(retVal) ? "" : ", ") + State;
                retVal += (string.IsNullOrEmpty(retVal) ? "" : " ") + Zip;
                return retVal;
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

        /// <summary>
        /// Starts with an empty model, so the pass-through properties have an object to read before
        /// a constructor assigns one.
        /// </summary>
        private PharmacyModel _pharmacy = new PharmacyModel();
        public PharmacyModel Pharmacy
        {
            get { return _pharmacy; }
            set 
            {
                _pharmacy = value;
                NotifyPropertyChanged("Pharmacy");
            }
        }

        public string PFax
        {
            // The stored and the returned values both pass through PhoneToString with "." as its
            // second argument, on both read and write.
            get { return MedsOrderValidation.PhoneToString(Pharmacy.PFax, "."); }
            set
            {
                Pharmacy.PFax = MedsOrderValidation.PhoneToString(value, ".");
                NotifyPropertyChanged("PFax");
            }
        }

        public string PPhone
        {
            get { return MedsOrderValidation.PhoneToString(Pharmacy.PPhone, "."); }
            set
            {
                Pharmacy.PPhone = MedsOrderValidation.PhoneToString(value, ".");
                NotifyPropertyChanged("PPhone");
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

        public string StoreName
        {
            get { return Pharmacy.StoreName; }
            set
            {
                Pharmacy.StoreName = value;
                NotifyPropertyChanged("StoreName");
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

        public string Zip
        {
            get { return Pharmacy.Zip; }
            set
            {
                Pharmacy.Zip = value;
                NotifyPropertyChanged("Zip");
            }
        }
        #endregion
        #region Constructors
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
        #endregion

        /// <summary>
        /// Copies into the existing model through PharmacyModel.Clone instead of sharing the
        /// source's model. A source with no model resets this one to an empty model. Replacing
        /// Pharmacy raises only its own notice, not those of the pass-through properties.
        /// </summary>
        public void Clone(PharmacyViewModel source)
        {
            if(source.Pharmacy == null)
                Pharmacy = new PharmacyModel();
            else
            {
                if(Pharmacy == null)
                    Pharmacy = new PharmacyModel();
                Pharmacy.Clone(source.Pharmacy);
            }
        }
    }
}
