/*
 * Turns a caret-separated tag string into a key/value dictionary and uses it to produce a
 * reference-site URL. The constructor parses the tags once and records the SYSTEM value. BuildURL
 * then maps that system to a service name for the account lookup and picks the matching
 * URLBuilderBase subclass. Afterwards it copies the fields that builder extracted (code, name,
 * type, lab and med flags, trace text) onto this object's read-only properties.
 */
using System.Web.Services;
using System.Collections.Generic;

using System;

using MSC.VC.Common;
using CSS_Patient;

namespace EvviMex
{
    public class URLBuilder
    {
        #region Private Fields

        /// <summary>
        /// Site and user IDs are set before ParseTags runs, because ParseTags appends them to the
        /// tag dictionary as SITE_ID and USER_ID.
        /// </summary>
        public string m_sSiteID = "";
        string m_sUserID = "";

        Dictionary<string, string> _tags = new Dictionary<string, string>();
        /// <summary>
        /// Stays MEDLINEPLUS when the tag string has no SYSTEM entry, so MedlinePlus is the
        /// fallback service.
        /// </summary>
        string _system = "MEDLINEPLUS";

        #endregion
        #region Constructors
        public URLBuilder(string tags, string siteID, string userID)
        {

            m_sSiteID = siteID;
            m_sUserID = userID;
            ParseTags(tags); 
        }

#endregion 

#region Public Property

        public string Code { get; private set; }
        public bool IsLab { get; private set; }
        public bool IsMed { get; private set; }
        public string Name { get; private set; }
        public bool NotifyInfoClose { get; private set; }
        public string TraceLogText { get; private set; }
        public string Type { get; private set; }
 
#endregion

#region Private Methods

        /// <summary>
        /// Keys are trimmed and upper-cased, while values keep their case. Dictionary.Add throws
        /// ArgumentException on a duplicate key, so a repeated key in the tag string, or a SITE_ID
        /// or USER_ID tag, raises it. For the sample string, SYSTEM sets _system to CLINICALKEY,
        /// and TYPE, CODE, NAME and TEXT become entries.
        /// </summary>
        private void ParseTags(string tags)
        {
            //SYSTEM=CLINICALKEY^TYPE=NDC^CODE=N0000010728^NAME=Toradol 15 Mg/ml Injection Solution^TEXT=
            _tags.Clear();
            NotifyInfoClose = false;
            string key;
            string val;
            foreach (string t in tags.Split('^'))
            {
                key = t.Piece("=").Trim().ToUpper();
                val = t.Piece("=", 2).Trim();
                if (key == "SYSTEM")
                {
                    _system = val;
                }
                // Only the key's presence matters here; its value is ignored.
                if (key == "NOTIFYINFOCLOSE")
                {
                    NotifyInfoClose = true;
                }
                _tags.Add(key, val);
            }
            _tags.Add("SITE_ID", m_sSiteID);
            _tags.Add("USER_ID", m_sUserID);
        }

#endregion

#region Public Methods

        public string BuildURL(Dictionary<string, string> buttonAccountNumbers)
        {
            IsLab = false;
            IsMed = false;

            string serviceName;
            // Chooses the key into the caller's account-number dictionary, and the indexer below
            // throws KeyNotFoundException if that name is missing. Example: UPTODATE looks up
            // INFO_BUTTON and MEDLINEPLUS looks up ED_BUTTON, while any other system is used as
            // its own key.
            switch (_system)
            {
                case "CLINICALKEY":
                case "UPTODATE":
                    serviceName = "INFO_BUTTON";
                    break;
                case "MEDLINEPLUS":
                    serviceName = "ED_BUTTON";
                    break;
                default:
                    // These should all be ClinicalKey, MedlinePlus, or UpToDate
                    serviceName = _system;
                    break;
            }

            var accountNumber = buttonAccountNumbers[serviceName];

            URLBuilderBase builder = null;
            // The builder is chosen from Keys.GetService(_system), not from _system directly, and
            // any unmatched result falls back to the MedlinePlus builder.
            switch (Keys.GetService(_system))
            {
                case "CLINICALKEY":
                    builder = new URLBuilderClinicalKey();
                    break;
                case "MEDLINEPLUS":
                    builder = new URLBuilderMedLinePlus();
                    break;
                case "UPTODATE":
                    builder = new URLBuilderUpToDate();
                    break;
                default:
                    builder = new URLBuilderMedLinePlus();
                    break;
            }

            if (builder == null)
            {
                TraceLogText = "";
                return "";
            }

            builder.AccountNo = accountNumber;

            // The builder's properties are filled only while its BuildURL parses the tags, so they
            // are copied here, afterwards.
            var retval = builder.BuildURL(_tags);
            Code = builder.Code;
            IsLab = builder.IsLab;
            IsMed = builder.IsMed;
            Name = builder.Name;
            TraceLogText = builder.TraceLogText();
            Type = builder.Type;

            return retval;
        }

        #endregion
    }
}
