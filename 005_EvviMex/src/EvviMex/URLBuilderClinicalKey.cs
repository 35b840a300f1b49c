/*
 * Adapts the base builder to ClinicalKey. The address carries the account number, CPT and ICD
 * fragments get a problem-list task context, and a medication name gets a medication-list task
 * context only when the NDC step produced nothing. That choice relies on base.BuildURL calling
 * ProcessNDC before ProcessName, with _medNeedsTaskContext carrying the result between them and
 * reset at the start of each BuildURL call.
 */
using System;
using System.IO;
using System.Net;

using System.Collections.Generic;
using System.Linq;

using MSC.VC.Common;

namespace EvviMex
{
    public class URLBuilderClinicalKey : URLBuilderBase
    {
        #region Public Methods

        /// <summary>
        /// Resetting the flag here stops an earlier NDC result from affecting a later call for a
        /// different type.
        /// </summary>
        public override string BuildURL(Dictionary<string, string> tags)
        {
            _medNeedsTaskContext = false;
            return base.BuildURL(tags);
        }

        #endregion
        #region Abstract Overridden Methods

        public override string TraceLogText()
        {
            return Constants.TraceLogText;
        }

        #endregion
        #region Virtual Overriden Methods

        protected override string ProcessURL(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return "";
            }

            // The base address already contains a query part, so the fragments are joined to it
            // with '&'; the account comes from GetAccount.
            return string.Format(Constants.URL, GetAccount()) + "&" + uri;
        }

        protected override string ProcessCPT()
        {
            return "taskContext.c.c=PROBLISTREV&taskContext.v.dn=Problem+list+review&" + base.ProcessCPT();
        }

        protected override string ProcessICD9()
        {
            return "taskContext.c.c=PROBLISTREV&taskContext.v.dn=Problem+list+review&" + base.ProcessICD9();
        }

        protected override string ProcessICD10()
        {
            return "taskContext.c.c=PROBLISTREV&taskContext.v.dn=Problem+list+review&" + base.ProcessICD10();
        }

        protected override string ProcessName()
        {
            var retval = base.ProcessName();

            // IsMed is true only for TYPE NDC, so only medications whose NDC step returned empty
            // get the medication task context.
            if (IsMed && _medNeedsTaskContext)
                retval = Constants.MedTaskContext + retval;

            return retval;
        }

        protected override string ProcessNDC()
        {
            var retval = base.ProcessNDC();
            _medNeedsTaskContext = String.IsNullOrEmpty(retval);

            return retval;
        }

        #endregion

        #region Protected Methods 

        /// <summary>
        /// Falls back to Constants.DefaultAccountNumber when no account number was supplied.
        /// </summary>
        protected override string GetAccount()
        {
            if (!String.IsNullOrEmpty(AccountNo))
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

        #region Private Fields

        bool _medNeedsTaskContext;

        #endregion 


        #region Private Methods

        /// <summary>
        /// Requests the account's base address and reports the account as authorized unless the
        /// response contains NotAuthorizedText. A failed request shows the error and returns true.
        /// </summary>
        bool CheckClinicalKeyAuthorization()
        {
            // Check for an invalid account number response
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(string.Format(Constants.URL, GetAccount()));
                req.Method = @"GET";
                var response = (HttpWebResponse)req.GetResponse();
                var sr = new StreamReader(response.GetResponseStream());
                var responseText = sr.ReadToEnd();

                response.Close();
                sr.Close();

                return !responseText.Contains(Constants.NotAuthorizedText);
            }
            // Error making request
            catch (Exception ex)
            {
                Utility.ShowError(string.Format(Constants.AuthorizationError, ex.Message));
                return true;
            }
        }

        #endregion

        #region Constants

        static class Constants
        {
            public const string MedTaskContext = "taskContext.c.c=MLREV&taskContext.v.dn=Medication+list+review&";
            public const string ProblemTaskContext = "taskContext.c.c=PROBLISTREV&taskContext.v.dn=Problem+list+review&";
            public const string URL = @"http://www.elsinfobutton.com/info/{0}?performer=PROV";
            public const string TraceLogText = @"ClinicalKey Connect URL";
            public const string DefaultAccountNumber = @"YOUR_CLINICALKEY_ACCOUNT_NUMBER";
            public const string NotAuthorizedText = @"There is an issue with this request";
            public const string AuthorizationError = "Error in CheckClinicalKeyAuthorization:\n{0}";
        }

        #endregion
    }
}
