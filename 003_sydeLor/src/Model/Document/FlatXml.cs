/*
 * A clinical document read for plain queries: the text as received (SourceXml) loaded without its
 * default namespace, so XPath such as "/ClinicalDocument/templateId" finds its elements.
 */
using System.Text.RegularExpressions;
using System.Xml;

namespace sydeLor.Model.Document
{
    public class FlatXml : XmlDocument
    {
        private static readonly Regex DefaultNamespace = new Regex("\\sxmlns=\"[^\"]*\"", RegexOptions.Compiled);

        public FlatXml(string xml)
        {
            SourceXml = xml;
            XmlResolver = null;
            LoadXml(DefaultNamespace.Replace(xml, ""));
        }

        public string SourceXml { get; }
    }
}
