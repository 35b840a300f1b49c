/*
 * Turns the SVRL text from one schematron run into a report for one document. It copies the
 * document's name, class and version, then adds one ValidationItem for each failed assertion. All
 * items share a single XPathDocument parsed from the document's source XML, so each item's
 * matching content is queried only when it is read. Two views group the failures by rule id for
 * binding, and each is created on first read and then kept. Dispose releases the readers behind
 * the shared document and clears the collections.
 */
using CDACommon.Document;
using CDACommon.Extensions;
using CDACommon.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Windows.Data;
using System.Xml;
using System.Xml.XPath;

namespace CDACommon.Validation
{
    public class ValidationReport : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Intended for designer use only
        /// </summary>
        [Obsolete("Intended for designer use only")]
        public ValidationReport() { }
        public ValidationReport(ICdaDocument doc, string svrlDoc)
        {
            DocumentName = doc.Source;
            DocumentType = doc.Class;
            DocumentVersion = doc.DocumentVersion;

            // Runs after the descriptive properties are set. A null or empty SVRL string leaves
            // ValidationFailures empty.
            LoadResults(doc, svrlDoc);
        }

        public string DocumentName
        {
            get { return _documentName; }
            set
            {
                _documentName = value;
                NotifyPropertyChanged("DocumentName");
            }
        }
        string _documentName;
        public string DocumentType
        {
            get { return _documentType; }
            set
            {
                _documentType = value;
                NotifyPropertyChanged("DocumentType");
            }
        }
        string _documentType;
        public string DocumentVersion
        {
            get { return _documentVersion; }
            set
            {
                _documentVersion = value;
                NotifyPropertyChanged("DocumentVersion");
            }
        }
        string _documentVersion;
        public ObservableCollection<ValidationItem> ValidationFailures
        {
            get { return _validationFailures; }
            set
            {
                _validationFailures = value;
                NotifyPropertyChanged("ValidationFailures");
            }
        }
        private ObservableCollection<ValidationItem> _validationFailures = new ObservableCollection<ValidationItem>();

        public ICollectionView GroupByIdView
        {
            get
            {
                if (_groupByIdView == null)
                {
                    // Each group is labelled with the first item's ID and rule text, so two
                    // failures with ID "a1" and text "Must have title" form one group "a1 - Must
                    // have title" with two items.
                    var groups = ValidationFailures.GroupBy(x => x.ID).Select(x => new { Type = x.First().ID + " - " + x.First().RuleText, Items = x });
                    _groupByIdView = CollectionViewSource.GetDefaultView(groups);
                }
                return _groupByIdView;
            }
        }
        ICollectionView _groupByIdView;

        /// <summary>
        /// Holds the string reader and XmlReader that fed the shared XPathDocument until Dispose
        /// releases them.
        /// </summary>
        private List<IDisposable> ChildDisposables = new List<IDisposable>();


        public CollectionViewSource GroupByIdSource
        {
            get
            {
                if(_groupByIdSource == null)
                {
                    _groupByIdSource = new CollectionViewSource();
                    // Unlike GroupByIdView, the label here is only the ID, without the rule text.
                    _groupByIdSource.Source = ValidationFailures.GroupBy(x => x.ID).Select(x => new {  Type = x.First().ID , Items = x });
                }
                return _groupByIdSource;
            }
        }
        CollectionViewSource _groupByIdSource;

        private void LoadResults(ICdaDocument doc, string svrlDoc)
        {
            if (string.IsNullOrEmpty(svrlDoc))
            {
                return;
            }

            // Load SVRL into an xml document
            var svrlXml = new XmlDocument();
            // LoadXml throws an XmlException if the SVRL text is not well-formed.
            svrlXml.LoadXml(svrlDoc);
            var xmlnsmgr = new XmlNamespaceManager(svrlXml.NameTable);
            // The svrl prefix must be mapped for the failed-assert query to resolve against the
            // SVRL namespace.
            xmlnsmgr.AddNamespace("svrl", "http://purl.oclc.org/dsdl/svrl");
            xmlnsmgr.AddNamespace("cda", "urn:hl7-org:v3");

            // Create an XPath Navigator for the source .. will be used later for retrieving values in document
            var reader = new StringReader(doc.SourceXml);
            var xmlRdr = XmlReader.Create(reader);
            // Parsed once here and shared by every item, rather than parsed once per failure.
            var xpathDoc = new XPathDocument(xmlRdr);
            ChildDisposables.Add(reader);
            ChildDisposables.Add(xmlRdr);

            // Only failed-assert elements directly under the schematron-output root are read;
            // other SVRL elements are ignored.
            var failures = svrlXml.SelectNodes("/svrl:schematron-output/svrl:failed-assert", xmlnsmgr);
            foreach (XmlNode failure in failures)
            {
                var id = failure.Attr("id");
                var location = failure.Attr("location");
                var test = failure.Attr("test");
                var ruleText = failure.Child("svrl:text").InnerText;

                // Handing over the XPathDocument defers each location query until that item's
                // content is shown.
                var item = new ValidationItem(id, location, test, ruleText, xpathDoc);
                ValidationFailures.Add(item);
            }
        }

        public ValidationItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                NotifyPropertyChanged("SelectedItem");
            }
        }
        ValidationItem _selectedItem;

        public void Dispose()
        {
            // Each disposal is wrapped separately, so one exception does not stop the remaining
            // children from being disposed.
            foreach(var child in ChildDisposables)
            {
                try
                {
                    child.Dispose();
                }
                catch { } // Don't care. Just be done with it.
            }

            ChildDisposables = null;
            // Clearing these through their property setters raises change notifications, so bound
            // views drop their references as well.
            SelectedItem = null;
            _groupByIdSource = null;
            ValidationFailures = null;
        }
    }
}
