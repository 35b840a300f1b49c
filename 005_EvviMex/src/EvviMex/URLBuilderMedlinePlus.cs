/*
 * Builds MedlinePlus Connect addresses by placing the base fragments after a fixed address. The
 * account number does not enter the URL, and IsAuthorized always allows the call.
 */
namespace EvviMex
{
    public class URLBuilderMedLinePlus : URLBuilderBase
    {
        #region Abstract Overriden Methods

        public override string TraceLogText()
        {
            return Constants.TraceLogText;
        }

        #endregion
        #region Virtual Overriden Methods


        /// <summary>
        /// The fragments are appended directly because the base address already ends with the query
        /// separator.
        /// </summary>
        protected override string ProcessURL(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return "";
            }

            return Constants.URL + uri;
        }

        #endregion
        #region Protected Methods

        /// <summary>
        /// The shown ProcessURL does not call this; it returns an empty default when no account
        /// number is set.
        /// </summary>
        protected override string GetAccount()
        {
            if (!string.IsNullOrEmpty(AccountNo))
            {
                return AccountNo;
            }

            return Constants.DefaultAccountNumber;
        }

        protected override bool IsAuthorized()
        {
            return true;
        }


        #endregion




        #region Constants

        static class Constants
        {
            public const string URL = @"http://apps.nlm.nih.gov/medlineplus/services/mpconnect.cfm?";
            public const string TraceLogText = @"MedlinePlus Connect URL";
            public const string DefaultAccountNumber = @"";

        }

        #endregion
    }
}
