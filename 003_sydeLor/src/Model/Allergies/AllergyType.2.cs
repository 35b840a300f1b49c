/*
 * Declares AllergyType and AllergyEventType as subclasses of CodeType; only AllergyEventType adds
 * a member, a settable SNOMED string.
 */
using System;

namespace sydeLor.Model.Allergies
{
    public class AllergyType : CodeType
    {
        public AllergyType() : base()
        {
        }
    }
}

namespace sydeLor.Model.Allergies
{
	public class AllergyEventType : CodeType
    {
        private String snomed;
        /// <summary>
        /// Plain get and set over snomed, which stays null until assigned.
        /// </summary>
        public String SNOMED
        {
            get { return this.snomed; }
            set { this.snomed = value; }
        }

        public AllergyEventType() : base()
        {
        }
    }
}
