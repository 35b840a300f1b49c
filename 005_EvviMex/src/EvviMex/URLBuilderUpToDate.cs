/*
 * Builds UpToDate addresses and checks authorization with a live request before any fragments are
 * built. The authorization parameters combine the account number with the site and user IDs taken
 * from the tags. They are therefore valid only after the base ParseTags has run, which
 * base.BuildURL does before calling IsAuthorized.
 */
using System;
using System.Net;
using System.IO;

using MSC.VC.Common;

namespace EvviMex
{
    public class URLBuilderUpToDate : URLBuilderBase
    {
        #region Abstract Overriden Methods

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

            // The fragments normally end in '&', so the authorization parameters follow directly,
            // and the base class then trims any trailing '&'.
            return Constants.URL + uri + (uri.EndsWith("&") ? "" : "&") + GetAuthorizationParams();
        }

        #endregion

        #region Protected Methods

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
            return CheckU2DAuth();
        }

        #endregion
        #region Private Methods

        string GetAuthorizationParams()
        {
            // Example: account A1, site 500 and user 42 give
            // representedOrganization.id.root=A1&assignedAuthorizedPerson.id.root=500|42.
            return string.Format(Constants.OrganizationRoot, GetAccount()) + "&" + string.Format(Constants.AuthorizedUserRoot, m_sSiteID, m_sUserID);
        }

        /// <summary>
        /// Denies access only when the response text contains NotAuthorizedText. A failed request
        /// shows the error and returns true, so the URL is still built.
        /// </summary>
        bool CheckU2DAuth()
        {
            // Check for an invalid account number response
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(Constants.URL + GetAuthorizationParams());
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
            public const string URL = @"http://uptodate.com/hl7/infobutton?";
            public const string TraceLogText = @"UpToDate Connect URL";
            public const string DefaultAccountNumber = @"YOUR_UPTODATE_ACCOUNT_NUMBER";
            public const string OrganizationRoot = @"representedOrganization.id.root={0}";
            public const string AuthorizedUserRoot = @"assignedAuthorizedPerson.id.root={0}|{1}";
            public const string NotAuthorizedText = @"not authorized";
            public const string AuthorizationError = "Error in CheckU2DAuth:\n{0}";
        }

#endregion

    }
}
