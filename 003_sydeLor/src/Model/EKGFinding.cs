/*
 * Describes one EKG finding by SNOMED concept ID, description, description code, ICD code and
 * status. Identity rests on the concept ID alone: Equals treats two findings with the same ID as
 * equal whatever their other fields, so collections and lookups merge such findings.
 */
using MSC.VC.Common;

namespace sydeLor.Model
{
    public class EKGFinding
    {
        private string _snomedConceptID;
        private string _description;
        private string _descriptionCode;
        private string _icdCode;
        private string _status;

        public string SNOMEDConceptID
        {
            get
            {
                return _snomedConceptID;
            }

            set
            {
                _snomedConceptID = value;
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                _description = value;
            }
        }

        public string DescriptionCode
        {
            get
            {
                return _descriptionCode;
            }

            set
            {
                _descriptionCode = value;
            }
        }

        public string ICDCode
        {
            get
            {
                return _icdCode;
            }

            set
            {
                _icdCode = value;
            }
        }

        public string Status
        {
            get
            {
                return _status;
            }

            set
            {
                _status = value;
            }
        }

        /// <summary>
        /// Lists show the description text as is, which may be null.
        /// </summary>
        public override string ToString()
        {
            return Description;
        }

        public override int GetHashCode()
        {
            // With a concept ID, the hash is that string's hash, matching Equals; with a null or
            // empty ID, it falls back to the object's own hash.
            return string.IsNullOrEmpty(SNOMEDConceptID) ? base.GetHashCode() : SNOMEDConceptID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var other = obj as EKGFinding;
            // Any object that is not an EKGFinding, including null, is unequal.
            if (other == null)
                return false;

            return other.SNOMEDConceptID == SNOMEDConceptID;
        }
    }
}
