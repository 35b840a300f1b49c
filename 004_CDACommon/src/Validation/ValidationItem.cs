/*
 * Holds one failed validation rule: its id, rule text, test expression and location path, plus a
 * display form of the location that drops the namespace-neutral element predicates. The matching
 * document content is fetched lazily. When the item is built with an XPathDocument, the first read
 * of ActualDocumentXml runs the raw location path against it, caches the text and releases the
 * document reference. Setters raise change notifications so bound views refresh.
 */
using CDACommon.ViewModel;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.XPath;

namespace CDACommon.Validation
{
    public class ValidationItem : BaseViewModel
    {
        /// <summary>
        /// Intended for Designer use only
        /// </summary>
        [Obsolete("Intended for Designer use only")]
        public ValidationItem() { }
        public ValidationItem(string id, string location, string testCode, string ruleText, string actualDocumentXml)
        {
            ID = id;
            _rawLocation = location;
            Location = FormatDisplayLocation(location);
            TestCode = testCode;
            RuleText = ruleText;
            ActualDocumentXml = actualDocumentXml;
        }
        /// <summary>
        /// Passing an empty string leaves the content unset, so the first read of ActualDocumentXml
        /// runs the query instead of returning a value.
        /// </summary>
        public ValidationItem(string id, string location, string testCode, string ruleText, XPathDocument documentQuery)
            :this(id, location, testCode, ruleText, string.Empty)
        {
            _documentQuery = documentQuery;
        }

        private static Regex _locationFormatter = new Regex(@"\*\[local-name\(\)='(.*?)'\]", RegexOptions.Compiled);
        private static string FormatDisplayLocation(string location)
        {
            return _locationFormatter.Replace(location, "$1");
        }

        public string ActualDocumentXml
        {
            get
            {
                // Do an actual query to retrieve the value only when needed.
                if (string.IsNullOrEmpty(_actualDocumentXml) && _documentQuery != null)
                {
                    // QueryForDocumentValue never returns an empty string, so the query runs at
                    // most once. Clearing the document reference afterwards also stops later reads
                    // from querying again, even if the setter empties the value.
                    _actualDocumentXml = QueryForDocumentValue();
                    _documentQuery = null;
                }
                return _actualDocumentXml;
            }
            set
            {
                _actualDocumentXml = value;
                NotifyPropertyChanged("ActualDocumentXml");
            }
        }
        private string _actualDocumentXml;
        public string ID
        {
            get { return _id; }
            set
            {
                _id = value;
                NotifyPropertyChanged("ID");
            }
        }
        string _id;
        public string Location
        {
            get { return _location; }
            set
            {
                _location = value;
                NotifyPropertyChanged("Location");
            }
        }
        string _location;
        /// <summary>
        /// Unformatted location path, kept because the display form in Location is no longer a
        /// valid query; the Location setter does not change it.
        /// </summary>
        string _rawLocation;
        public string RuleText
        {
            get { return _ruleText; }
            set
            {
                _ruleText = value;
                NotifyPropertyChanged("RuleText");
            }
        }
        string _ruleText;
        public string TestCode
        {
            get { return _testCode; }
            set
            {
                _testCode = value;
                NotifyPropertyChanged("TestCode");
            }
        }
        string _testCode;


        XPathDocument _documentQuery;

        /// <summary>
        /// Each matched node's outer XML is followed by a blank line, and the final Trim removes
        /// the trailing ones. An invalid path makes Select throw an XPathException.
        /// </summary>
        private string QueryForDocumentValue()
        {
            // Do query
            var iter = _documentQuery.CreateNavigator().Select(_rawLocation);
            var resultXml = new StringBuilder();
            while (iter.MoveNext())
            {
                var node = iter.Current;
                resultXml.AppendLine(node.OuterXml);
                resultXml.AppendLine();
            }

            // Format results
            var x = resultXml.ToString().Trim();
            // No matching nodes yields the fixed text "No value found" rather than an empty
            // string.
            if (string.IsNullOrEmpty(x))
                return "No value found";
            else
                return x;
        }
    }
}
