/*
 * Holds one referral's name, date, status and provider identifier and name as plain settable
 * properties, with no validation or change notification.
 */
using System;

namespace NORVOTRO.Model
{
    public class Referral
    {
        string myReferralName;
        /// <summary>
        /// Being a DateTime, the date is never null; a referral whose date was never set reports
        /// DateTime.MinValue.
        /// </summary>
        DateTime myReferralDate;
        string myStatus;
        int myProviderIEN;
        string myProviderName;

        public string ReferralName
        {
            get { return myReferralName; }
            set { myReferralName = value; }
        }

        public DateTime ReferralDate
        {
            get { return myReferralDate; }
            set { myReferralDate = value; }
        }

        public string Status
        {
            get { return myStatus; }
            set { myStatus = value; }
        }

        public int ProviderIEN
        {
            get { return myProviderIEN; }
            set { myProviderIEN = value; }
        }

        public string ProviderName
        {
            get { return myProviderName; }
            set { myProviderName = value; }
        }
    }
}
