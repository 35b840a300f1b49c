/*
 * Resolves a reference ID to the text of the element that carries that ID inside a narrative XML
 * node.
 */
using System;
using System.Xml;

namespace sydeLor.Model.Document
{
    public class TextReference
    {
        public TextReference(XmlNode narrativeNode)
        {
            NarrativeNode = narrativeNode;
        }

        public XmlNode NarrativeNode { get; }

        public string Lookup(string id)
        {
            if (String.IsNullOrEmpty(id) || NarrativeNode == null) return "";
            // TrimStart removes every leading '#', so "#r1" and "r1" both match ID "r1"; the first
            // matching descendant in document order wins.
            var trimmedId = id.TrimStart('#');
            foreach (XmlNode node in NarrativeNode.SelectNodes(".//*[@ID]"))
            {
                if (node.Attributes?["ID"]?.Value == trimmedId) return node.InnerText ?? "";
            }
            return "";
        }
    }
}
