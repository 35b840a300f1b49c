/*
 * Reads the medication entries out of the human-readable part of a clinical XML document and
 * returns them as one string. GetSourceMedications parses the text, then walks ClinicalDocument,
 * component, structuredBody, component and section by element name. In each section not cut off by
 * a non-medications title, it collects the inner text of every content element found under text,
 * list and item. Entries are joined with a caret, and the result is empty when no such entries
 * exist.
 */
using System;
using System.Windows;
using System.Xml;

using sydeLor.Model;
using sydeLor.ViewModel;

namespace sydeLor.Service
{
    public static class CdaSourceSvc
    {
        public static string GetSourceMedications(string xmlContents)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities referenced by the
            // document.
            doc.XmlResolver = null;
            string source = "";            
            // Parsing sits outside the try, so malformed XML throws to the caller instead of
            // reaching the message box below.
            doc.LoadXml(xmlContents);

            try
            {
                // XmlNode.Name is the qualified name, so each match needs the element's prefix, if
                // any, to equal the Keys constant exactly; at every level only direct children are
                // checked.
                foreach (XmlNode rootNode in doc.ChildNodes)
                {
                    if (rootNode.Name == Keys.CcdaXmlNodes.ClinicalDocument)
                    {
                        foreach (XmlNode componentNode in rootNode.ChildNodes)
                        {
                            if (componentNode.Name == Keys.CcdaXmlNodes.component)
                            {
                                foreach (XmlNode structuredBodyNode in componentNode.ChildNodes)
                                {
                                    if (structuredBodyNode.Name == Keys.CcdaXmlNodes.structuredBody)
                                    {
                                        foreach (XmlNode componentNode2 in structuredBodyNode.ChildNodes)
                                        {
                                            if (componentNode2.Name == Keys.CcdaXmlNodes.component)
                                            {
                                                foreach (XmlNode sectionNode in componentNode2.ChildNodes)
                                                {
                                                    if (sectionNode.Name == Keys.CcdaXmlNodes.section)
                                                    {
                                                        foreach (XmlNode codeOrTitleNode in sectionNode.ChildNodes)
                                                        {
                                                            // The section's children are read in order, and the
                                                            // first title whose InnerText differs from the
                                                            // medications text ends that section; the comparison
                                                            // is exact, including case and whitespace. A text
                                                            // element that comes before such a title, or sits in
                                                            // a section with no title, is still read.
                                                            if (codeOrTitleNode.Name == Keys.CcdaXmlNodes.title && codeOrTitleNode.InnerText != Keys.CcdaSectionText.Medications)
                                                            {                                                                
                                                                break;
                                                            }
                                                            else
                                                            {                                                                
                                                                if (codeOrTitleNode.Name == Keys.CcdaXmlNodes.text)
                                                                {
                                                                    foreach (XmlNode listNode in codeOrTitleNode.ChildNodes)
                                                                    {
                                                                        if (listNode.Name == Keys.CcdaXmlNodes.list)
                                                                        {
                                                                            foreach (XmlNode itemNode in listNode.ChildNodes)
                                                                            {
                                                                                if (itemNode.Name == Keys.CcdaXmlNodes.item)
                                                                                {
                                                                                    foreach (XmlNode contentNode in itemNode.ChildNodes)
                                                                                    {
                                                                                        if (contentNode.Name == Keys.CcdaXmlNodes.content)
                                                                                        {
                                                                                            // Each content element becomes one entry, and later
                                                                                            // ones get a caret in front: contents A, B and C
                                                                                            // across any items and medication sections give
                                                                                            // A^B^C. A caret inside an entry's own text is not
                                                                                            // escaped.
                                                                                            if (source.Length == 0)
                                                                                                source = contentNode.InnerText;
                                                                                            else
                                                                                                source = source + "^" + contentNode.InnerText;
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }

                                                            }
                                                        }
                                                    }
                                                    
                                                }
                                            }                                            
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Shows the error text to the user and falls through, so the caller gets whatever
                // entries were joined before the failure.
                MessageBox.Show(ex.Message);
            }
            
            return source;
        }
    }
}
