/*
 * Assembles a reference-site query string from the tag dictionary and the current patient.
 * BuildURL reads patient age and sex, resets and fills the private fields in ParseTags, and asks
 * the subclass IsAuthorized. It then appends fragments in a fixed order: one code fragment chosen
 * by TYPE, then name, text, language and, only if something was produced, patient data. Each
 * fragment ends in '&'; the subclass ProcessURL wraps the result with its base address and the
 * trailing '&' is trimmed. Subclasses change the output by overriding the virtual Process methods,
 * which read the fields ParseTags set.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;

using MSC.VC.Common;

using RxNormSrv;

namespace EvviMex
{
    public abstract class URLBuilderBase
    {
        #region Protected Fields

        /// <summary>
        /// Filled from the SITE_ID and USER_ID tags by ParseTags, so subclasses can rely on them
        /// only after BuildURL has parsed the tags.
        /// </summary>
        protected string m_sSiteID = "";
        protected string m_sUserID = "";

        #endregion
        #region Private Fields

        private bool m_bNotifyInfoClose;
        private string m_sType;
        private string m_sCode;
        private string m_sName;
        private string m_sText;
        private string m_sRxcui;
        private string m_sLang;
        private string m_sSystem;
        private string m_sLoinc;
        private string m_sSnomed;

        #endregion


        #region Abstract Methods

        abstract public string TraceLogText();
        /// <summary>
        /// Receives the joined fragments and returns the full address; each shown subclass returns
        /// an empty string for empty input.
        /// </summary>
        abstract protected string ProcessURL(string uri);
        abstract protected bool IsAuthorized();
        abstract protected string GetAccount();

        #endregion

        #region Public Properties

        public string Code { get { return m_sCode; } 
        }
 
        public string AccountNo { get; set; }

        public bool IsLab { get; private set; }

        public bool IsMed { get; private set; }

        public string Name { get { return m_sName; } }

        /// <summary>
        /// Set at the start of each BuildURL and left empty when no patient with a nonzero Handle
        /// is available, in which case ProcessPatient adds nothing.
        /// </summary>
        private string PatientAge { get; set; }

        private string PatientGender { get; set; }

        public string Type { get { return m_sType; } }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns empty when IsAuthorized is false or when no code, name, text or language
        /// fragment was produced, so patient fields alone never make a URL. Example with TYPE=NDC,
        /// CODE=N0000010728, NAME=Toradol 15 Mg/ml Injection Solution and no patient: ProcessNDC
        /// gives the CODE fragment and ProcessName adds mainSearchCriteria.v.dn=Toradol&amp;. The
        /// final '&amp;' is removed after ProcessURL.
        /// </summary>
        virtual public string BuildURL(Dictionary<string, string> tags)
        {
            PatientAge = "";
            PatientGender = "";

            var patient = VCInit.VCPatient();
            if (patient != null)
            {
                if (patient.Handle != 0)
                {
                    // The cast to int drops any fractional part of Age.
                    PatientAge = ((int) patient.Age).ToString();
                    PatientGender = patient.Sex;
                }
                patient = null;
            }
            string retval = "";

            // Must precede IsAuthorized, since the UpToDate check reads the site and user IDs that
            // ParseTags fills.
            ParseTags(tags);
            if (!IsAuthorized())
            {
                return "";
            }

            #region build uri's and check to make sure we have something to send
            switch (m_sType)
            {
                // A code takes the ICD-9 path only when it matches the ICD-9 pattern and not the
                // ICD-10 one. Example: 250.00 fails ICD-10, which needs a leading letter, and goes
                // to ICD-9; V12.5 matches both patterns and goes to ICD-10; an empty code also
                // goes to ICD-10.
                case "ICD":
                    bool bICD9 = IsICD9(m_sCode);
                    bool bICD10 = IsICD10(m_sCode);
                    if (bICD9 && !bICD10)
                    {
                        retval += ProcessICD9();
                    }
                    else
                    {
                        retval += ProcessICD10();
                    }
                    break;
                case "CPT":
                    retval += ProcessCPT();
                    break;
                case "SNOMED":
                    retval += ProcessSNOMED();
                    break;
                case "NDC":
                    retval += ProcessNDC();
                    break;
                case "LAB":
                    IsLab = true;
                    retval += ProcessLAB();
                    break;
                default:
                    break;
            }
            // These run for every type, including unknown ones, so a tag set with only NAME or
            // TEXT still yields a URL.
            retval += ProcessName();
            retval += ProcessText();
            retval += ProcessLang();

            if (retval.Length <= 0)
                return "";

            retval += ProcessPatient();
            #endregion

            char[] charsToTrim = { '&' };
            retval = ProcessURL(retval);

            // Trim any ampersand from the end
            retval = retval.TrimEnd(charsToTrim);


            return retval;
        }

        /// <summary>
        /// Without a code only the code-system parameter is emitted, which still counts as a
        /// non-empty fragment in BuildURL.
        /// </summary>
        protected virtual string ProcessCPT()
        {
            string retval = "";
            if (!string.IsNullOrEmpty(m_sCode))
            {
                retval = "mainSearchCriteria.v.cs=2.16.840.1.113883.6.12&mainSearchCriteria.v.c=" + HttpUtility.UrlEncode(m_sCode) + "&";
            }
            else
            {
                retval = "mainSearchCriteria.v.cs=2.16.840.1.113883.6.96&";
            }

            return retval;
        }

        /// <summary>
        /// A SNOMED tag takes precedence over CODE, and its value is appended without URL encoding,
        /// unlike CODE.
        /// </summary>
        protected virtual string ProcessICD9()
        {
            string retval = "";
            if (!string.IsNullOrEmpty(m_sSnomed))
            {
                retval = "mainSearchCriteria.v.cs=2.16.840.1.113883.6.96&mainSearchCriteria.v.c=" + m_sSnomed + "&";
            }
            else if (!string.IsNullOrEmpty(m_sCode))
            {
                retval = "mainSearchCriteria.v.cs=2.16.840.1.113883.6.103&mainSearchCriteria.v.c=" + HttpUtility.UrlEncode(m_sCode) + "&";
            }
            else
            {
                retval = "mainSearchCriteria.v.cs=2.16.840.1.113883.6.96&";
            }

            return retval;
        }

        /// <summary>
        /// Same precedence as ProcessICD9; only the code-system value used in the CODE branch
        /// differs.
        /// </summary>
        protected virtual string ProcessICD10()
        {
            string retval = "";
            if (!string.IsNullOrEmpty(m_sSnomed))
            {
                retval = "mainSearchCriteria.v.cs=2.16.840.1.113883.6.96&mainSearchCriteria.v.c=" + m_sSnomed + "&";
            }
            else if (!string.IsNullOrEmpty(m_sCode))
            {
                retval = "mainSearchCriteria.v.cs=2.16.840.1.113883.6.3&mainSearchCriteria.v.c=" + HttpUtility.UrlEncode(m_sCode) + "&";
            }
            else
            {
                retval = "mainSearchCriteria.v.cs=2.16.840.1.113883.6.96&";
            }

            return retval;
        }

        /// <summary>
        /// Returns empty when no LOINC tag was given, so a LAB tag set with only CODE produces no
        /// code fragment.
        /// </summary>
        protected virtual string ProcessLAB()
        {
            string retval = "";
            if (!string.IsNullOrEmpty(m_sLoinc))
            {
                retval = "mainSearchCriteria.v.cs=2.16.840.1.113883.6.1&mainSearchCriteria.v.c=" + m_sLoinc + "&";
            }

            return retval;
        }

        /// <summary>
        /// The LANG value is translated through Keys.LangCodes before it is appended.
        /// </summary>
        protected virtual string ProcessLang()
        {
            string retval = "";
            if (!string.IsNullOrEmpty(m_sLang))
            {
                retval = "informationRecipient.languageCode.c=" + Keys.LangCodes(m_sLang) + "&";
            }

            return retval;
        }

        /// <summary>
        /// m_sName was already URL-encoded by ParseTags, so it is appended as is.
        /// </summary>
        protected virtual string ProcessName()
        {
            string retval = "";
            if (!string.IsNullOrEmpty(m_sName))
            {
                retval = "mainSearchCriteria.v.dn=" + m_sName + "&";
            }

            return retval;
        }

        /// <summary>
        /// RXCUI takes precedence over CODE, and with neither the result is empty, which the
        /// ClinicalKey subclass reads to decide on a task context.
        /// </summary>
        protected virtual string ProcessNDC()
        {
            string retval = "";
            if (!string.IsNullOrEmpty(m_sRxcui))
            {
                retval = "mainSearchCriteria.v.cs=2.16.840.1.113883.6.88&mainSearchCriteria.v.c=" + m_sRxcui + "&";
            }
            else if (!string.IsNullOrEmpty(m_sCode))
            {
                retval = "mainSearchCriteria.v.cs=2.16.840.1.113883.6.69&mainSearchCriteria.v.c=" + HttpUtility.UrlEncode(m_sCode) + "&";
            }
            
            return retval;
        }

        /// <summary>
        /// Age is sent as age.v.v with unit a, and sex is passed unchanged from the patient record.
        /// </summary>
        protected virtual string ProcessPatient()
        {
            string retval = "";
            if (!string.IsNullOrEmpty(PatientAge))
            {
                retval += "age.v.u=a&age.v.v=" + PatientAge + "&";
            }
            if (!string.IsNullOrEmpty(PatientGender))
            {
                retval += "patientPerson.administrativeGenderCode.c=" + PatientGender + "&";
            }

            return retval;
        }

        /// <summary>
        /// Queries DBManagerService.getDrugs with only the first word of data. It scores every
        /// returned concept by how many input words prefix-match some word of its STR and emits the
        /// RXCUI of the first highest-scoring concept. Example: input Toradol 15 Mg against the
        /// string Toradol 15 MG/ML Injection scores 3, since MG is a prefix of MG/ML. Empty or
        /// all-delimiter input, or no concept scoring above zero, gives an empty string.
        /// </summary>
        protected virtual string ProcessRxcui(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return "";
            }

            string retval = "";
            char[] delimiters = new char[] { ' ', ',', '.', ';', '[', ']', '(', ')' };
            string[] arr_words = data.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            List<matchRecType> matches;
            var service = new DBManagerService();

            try
            {
            if (arr_words.Length > 0)
            {
                matches = new List<matchRecType>();
                RxConceptGroup[] drugs = service.getDrugs(arr_words[0]);
                int grpCount = 0, cncpCount;
                foreach (RxConceptGroup rxGrp in drugs)
                {
                    cncpCount = 0;
                    foreach (RxConcept rxRec in rxGrp.rxConcept)
                    {
                        matchRecType testRec = new matchRecType(grpCount, cncpCount);
                        string[] rec_words = rxRec.STR.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                        if (rec_words.Length > 0)
                        {
                            foreach (string inWord in arr_words)
                            {
                                foreach (string str in rec_words)
                                {
                                    if (PartialMatch(inWord.ToUpper(), str.ToUpper()))
                                    {   
                                        // The break counts each input word at most once per
                                        // concept, however many of the concept's words it matches.
                                        testRec.Matches++;
                                        break;
                                    }
                                }
                            }
                        }
                        if (testRec.Matches > 0) matches.Add(testRec);
                        cncpCount++;
                    }
                    grpCount++;
                }
                // max stays -1 only when matches is empty, and then cnt stays 0, so matches[max]
                // is reached only with a valid index.
                int max = -1, numMax = 0, i = 0, cnt = 0;
                foreach (matchRecType rec in matches)
                {
                    if (rec.Matches > numMax)
                    {
                        max = i;
                        numMax = rec.Matches;
                    }
                    i++;
                }
                foreach (matchRecType rec in matches)
                {
                    if (rec.Matches == numMax) cnt++;
                }
                if (cnt > 0)
                {
                    matchRecType bestMatchRec = matches[max];
                    RxConcept bestMatch = drugs[bestMatchRec.GrpIndex].rxConcept[bestMatchRec.CnpIndex];
                    retval = "mainSearchCriteria.v.cs=2.16.840.1.113883.6.88&mainSearchCriteria.v.c=" + bestMatch.RXCUI + "&";
                }
                // Nulling service after closing keeps the finally block from closing it again; on
                // an exception or an empty word list the finally block does the close.
                service.close();
                service = null; 
            }
            }
            finally
            {
                if (service != null) service.close();
            }

            return retval;
        }

        /// <summary>
        /// An empty code still emits the code-system parameter, so BuildURL sees a non-empty
        /// fragment.
        /// </summary>
        protected virtual string ProcessSNOMED()
        {
            string retval = "";
            if (!string.IsNullOrEmpty(m_sCode))
            {
                retval = "mainSearchCriteria.v.cs=2.16.840.1.113883.6.96&mainSearchCriteria.v.c=" + HttpUtility.UrlEncode(m_sCode) + "&";
            }
            else
            {
                retval = "mainSearchCriteria.v.cs=2.16.840.1.113883.6.96&";
            }

            return retval;
        }

        /// <summary>
        /// Sends the free text as a display name under its own fixed code-system value,
        /// URL-encoding it here.
        /// </summary>
        protected virtual string ProcessText()
        {
            string retval = "";
            if (!string.IsNullOrEmpty(m_sText))
            {
                retval = "mainSearchCriteria.v.cs=2.16.840.1.113883.11.76&mainSearchCriteria.v.dn=" + HttpUtility.UrlEncode(m_sText) + "&";
            }

            return retval;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Accepts three digits, V plus two digits, or E plus three digits, each with an optional
        /// short decimal part, such as 250.00, V12.5 or E880.1.
        /// </summary>
        bool IsICD9(string code)
        {
            if (String.IsNullOrEmpty(code))
            {
                return false;
            }

            return Regex.IsMatch(code, @"^(V\d{2}(\.\d{1,2})?|\d{3}(\.\d{1,2})?|E\d{3}(\.\d)?)$");
        }

        /// <summary>
        /// Null or empty counts as ICD-10 here, which is why an empty code reaches ProcessICD10.
        /// Otherwise the code needs a letter other than U, then a digit, then a letter or digit,
        /// with up to four more after a dot, as in E11.9. Lowercase letters do not match.
        /// </summary>
        bool IsICD10(string code)
        {
            if (String.IsNullOrEmpty(code))
            {
                return true;
            }

            return Regex.IsMatch(code, @"^[A-TV-Z][0-9][A-Z0-9](\.[A-Z0-9]{1,4})?$");
        }

        /// <summary>
        /// Resets every field first so values from an earlier BuildURL call do not carry over. Keys
        /// are matched exactly and case-sensitively, and unknown keys are ignored.
        /// </summary>
        void ParseTags(Dictionary<string, string> tags)
        {
            m_sCode = "";
            m_sLang = "";
            m_sName = "";
            m_sRxcui = "";
            m_sText = "";
            m_sType = "";
            m_sSystem = "";
            IsLab = false;
            IsMed = false;
            m_sLoinc = "";
            m_sSnomed = "";
            m_sSiteID = "";
            m_sUserID = "";

            var numbers = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
            var star = new char[] { '*' };
            var skips = new char[] { '|', ' ' };

                foreach (var tag in tags)
                {
                    var tagKey = tag.Key;
                    var tagVal = tag.Value;

                    switch (tagKey)
                    {
                        case "NOTIFYINFOCLOSE":
                            m_bNotifyInfoClose = true;
                            break;
                        case "CODE":
                            m_sCode = tagVal.Trim();
                            break;
                        case "NAME":
                            m_sName = tagVal;
                            // Cuts the name at the character before the first digit when that
                            // digit lies past index 1. Example: Toradol 15 Mg/ml Injection
                            // Solution has its first digit at index 8, so Substring(0, 7) keeps
                            // Toradol. Leading stars and trailing bars or spaces are then removed
                            // and the result URL-encoded.
                            if (tagVal.IndexOfAny(numbers) > 1)
                            {
                                int ind = tagVal.IndexOfAny(numbers) - 1;
                                m_sName = tagVal.Substring(0, ind).Trim();
                            }
                            m_sName = m_sName.TrimStart(star);
                            m_sName = m_sName.TrimEnd(skips);
                            m_sName = HttpUtility.UrlEncode(m_sName);
                            break;
                        case "TEXT":
                            m_sText = tagVal.Trim();
                            break;
                        case "TYPE":
                            m_sType = tagVal;
                            // IsLab and IsMed follow the TYPE value exactly, so a lowercase type
                            // sets neither.
                            IsLab = (m_sType == "LAB");
                            IsMed = (m_sType == "NDC");
                            break;
                        case "LANG":
                            m_sLang = tagVal.Trim();
                            break;
                        case "RXCUI":
                            m_sRxcui = tagVal.Trim();
                            break;
                        case "SYSTEM":
                            m_sSystem = Keys.GetService(tagVal.Trim());
                            break;
                        case "LOINC":
                            m_sLoinc = tagVal.Trim();
                            break;
                        case "SNOMED":
                            m_sSnomed = tagVal.Trim();
                            break;
                        case "SITE_ID":
                            m_sSiteID = tagVal.Trim();
                            break;
                        case "USER_ID":
                            m_sUserID = tagVal.Trim();
                            break;
                    }
                }
        }

        /// <summary>
        /// Returns true when the shorter string is an ordinal prefix of the longer one; the swap
        /// puts the shorter string in a. Example: MG and MG/ML match, while MG and MCG do not. The
        /// caller upper-cases both sides first.
        /// </summary>
        bool PartialMatch(string a, string b)
        {
            if (a.Length > b.Length)
            {
                return PartialMatch(b, a);
            }

            bool retval = true;
            for (int i = 0; (retval && i < a.Length); i++)
            {
                if (a[i] != b[i])
                {
                    retval = false;
                }
            }
            return retval;

        }

        #endregion
    }
}
