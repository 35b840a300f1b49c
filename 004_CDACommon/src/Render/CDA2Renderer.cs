/*
 * Renders with CDA_401.xsl as the main stylesheet plus the support resources listed in
 * Keys.StyleResourceNames.CDA2.OtherStyleFiles, which are copied beside it. Before the transform
 * it removes every translation element under section codes and stores the reserialized document.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace CDACommon.Render
{
	public class CDA2Renderer : XmlRendererBase
	{
		protected override IEnumerable<StyleSheetFile> ResolveStyleSheetFiles()
		{
			var files = new List<StyleSheetFile>();
			var extraResources = Keys.StyleResourceNames.CDA2.OtherStyleFiles;
			
			files.Add(FromResource("CDA_401.xsl", true));
			files.AddRange(extraResources.Select(name => FromResource(name, false)));
			return files;
		}

		protected override void BeforeTransform()
		{
			// fix bug with null values with note text
			var doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(Document);
			var mgr = new XmlNamespaceManager(doc.NameTable);
			mgr.AddNamespace("hl7", "urn:hl7-org:v3");
			var nodes = doc.SelectNodes("//hl7:ClinicalDocument//hl7:section/hl7:code/hl7:translation", mgr);
			// When nothing matches, Document keeps the string produced by the earlier steps.
			if (nodes.Count == 0) return;

			foreach (XmlNode node in nodes)
			{
				node.ParentNode.RemoveChild(node);
			}

			Document = doc.OuterXml;
		}
	}
}
