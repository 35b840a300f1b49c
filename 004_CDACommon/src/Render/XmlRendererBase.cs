/*
 * Turns a document string into rendered output with XSLT. Render restricts the document to the
 * requested sections, asks the subclass for its sheets and adds any missing xml-stylesheet
 * instructions. It then copies every sheet into a shared temp folder and transforms a temp copy of
 * the document with the first main sheet. Results pass between steps through the Document field,
 * and subclasses may replace it in BeforeTransform or AfterTransform. Temp document files are
 * deleted afterwards even when a step throws.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Xsl;
using CDACommon.Extensions;

#endregion

namespace CDACommon.Render
{
	public abstract class XmlRendererBase : IRenderDocument<string>
	{
		/// <summary>
		/// Working document between pipeline steps; Render returns whatever it holds after
		/// AfterTransform.
		/// </summary>
		protected string Document;
		protected string DocumentVersion;
		protected IEnumerable<string> Sections;

		private IEnumerable<StyleSheetFile> StyleFiles;
		protected bool OverwriteExistingSheets = false;

		#region Abstract and Virtual

		protected abstract IEnumerable<StyleSheetFile> ResolveStyleSheetFiles();

		protected virtual void BeforeTransform()
		{
		}

		protected virtual void AfterTransform()
		{
		}

		protected virtual void PerformCleanup()
		{
		}

		#endregion

		#region Internal Members

		/// <summary>
		/// Manifest resource names of this assembly, read once and cached statically for all
		/// renderers.
		/// </summary>
		protected static string[] AssemblyResources
		{
			get
			{
				if (assemblyResources == null)
					assemblyResources = Assembly.GetExecutingAssembly().GetManifestResourceNames();
				return assemblyResources;
			}
		}

		/// <summary>
		/// Each call overwrites the instance fields, so the hooks see the state of the latest call.
		/// A null sections argument becomes an empty array, which leaves the document unrestricted.
		/// </summary>
		public string Render(string rawDocument, IEnumerable<string> sections = null)
		{
			try
			{
				// Restrict Rendering
				Sections = sections ?? new String [0];
				Document = RestrictToSections(rawDocument, Sections);
				// Get the style sheet for this document
				StyleFiles = ResolveStyleSheetFiles();
				Document = InsertHeaderReferences(Document, StyleFiles);

				// After this call, all style related files will be local instead of in an resource assembly
				CopySheetFiles(StyleFiles, GetTempDir());

				// BeforeTransform sees the restricted document with its instructions, while
				// AfterTransform sees the transform output.
				BeforeTransform();
				Document = Transform(Document, StyleFiles, GetTempXmlFilePath());
				AfterTransform();
				PerformCleanup();
			}
			finally
			{
				// Runs even when a step throws, in which case the exception propagates and nothing
				// is returned.
				PerformInternalCleanup();
			}
			
			return Document;
		}

		protected static string Transform(string document, IEnumerable<StyleSheetFile> styleFiles, string tempFilePath)
		{
			// Only the first sheet of type Style is applied; support sheets are not applied
			// directly.
			var firstStylesheet = styleFiles.First(x => x.FileType == SheetFileType.Style);
			if (firstStylesheet == null) return document;

			CreateFile(tempFilePath, document);
			XmlReader reader;
			using (var style = GetStream(firstStylesheet))
			{
				// The temp file's URI is the base for the stylesheet, so relative includes,
				// imports and document() calls resolve in the temp folder where CopySheetFiles put
				// the support files.
				reader = XmlReader.Create(style, null, new Uri(tempFilePath).AbsoluteUri);
				var xslTransform = new XslCompiledTransform();
				// TrustedXslt enables the document() function and embedded script, and
				// XmlUrlResolver resolves the external references.
				xslTransform.Load(reader, XsltSettings.TrustedXslt, new XmlUrlResolver());
				using (var rendered = new MemoryStream())
				using (var reader1 = new StreamReader(rendered))
				{
					xslTransform.Transform(tempFilePath, null, rendered);
					rendered.Seek(0, SeekOrigin.Begin);
					return reader1.ReadToEnd();
				}
			}
		}

		/// <summary>
		/// Keeps the original text up to and including the structuredBody opening tag, then a
		/// wrapping component and section, every body component whose section title matches a
		/// requested name ignoring case, and fixed closing tags. Components keep document order,
		/// duplicate requests add nothing, and untitled components never match. Asking for
		/// 'medications', for example, keeps only a component titled 'Medications'.
		/// </summary>
		protected static string RestrictToSections(string doc, IEnumerable<String> sections)
		{
			/*
			 <?xml version="1.0" encoding="UTF-8"?>
			 <?xml-stylesheet type="text/xsl" href="CDA_GARRALIN.xsl"?>
			 <ClinicalDocument xmlns="urn:hl7-org:v3">
				 <component>
					 <structuredBody>
						 <component>
			 */
			if (sections == null || sections.Count() == 0) return doc;
			var indexOfStructuredBody = doc.IndexOf("<structuredBody", StringComparison.Ordinal);
			// A body tag that is absent, or found at index 0, leaves the document unchanged.
			if (indexOfStructuredBody <= 0) return doc; // return the xml document without modification
			// Get the opening
			while (doc[indexOfStructuredBody] != '>') indexOfStructuredBody++;	// step out of the opening element
			// The scan stops at the first '>' after the tag name, so the prefix keeps the opening
			// tag, its attributes and everything before it; anything after the body is replaced by
			// the closing string.
			var documentOpening = doc.Substring(0, indexOfStructuredBody + 1);
			documentOpening += "<component><section>";

			// Loop over the sections we want
			var sectionBody = "";

			// Get the closing
			var closing = "</section></component></structuredBody></component></ClinicalDocument>";

			var xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(doc);
			var nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
			nsmgr.AddNamespace("q", "urn:hl7-org:v3");
			var sectionList = xmlDoc.SelectNodes("//q:structuredBody/q:component", nsmgr);

			foreach (XmlNode section in sectionList)
			{
				var sectionTitle = section.SelectSingleNode("q:section/q:title", nsmgr)?.InnerText;
				
				if (sections.Any(x => x.Equals(sectionTitle, StringComparison.OrdinalIgnoreCase)))
					sectionBody += section.OuterXml + Environment.NewLine;
			}

			return documentOpening + sectionBody + closing;
		}

		/// <summary>
		/// Deletes every .tmpxml file in the temp folder, not only this call's file, and ignores
		/// delete failures; sheet copies are kept for later renders.
		/// </summary>
		private void PerformInternalCleanup()
		{
			var tmpLocation = GetTempDir();
			if (!Directory.Exists(tmpLocation)) return;
			// best effort to clean up tmp files

			foreach (var file in Directory.GetFiles(tmpLocation, "*.tmpxml"))
				try
				{
					File.Delete(file);
				}
				catch
				{
				}
		}

		/// <summary>
		/// Existing instruction hrefs are compared to main sheet names ignoring case; if every main
		/// sheet is already named, the original string is returned untouched.
		/// </summary>
		protected static string InsertHeaderReferences(string rawDocument, IEnumerable<StyleSheetFile> sheets)
		{
			var usableFiles = sheets.Where(x => x.FileType == SheetFileType.Style).ToList();
			if (usableFiles.Count == 0) return rawDocument;
			var doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(rawDocument);

			var nodes = doc.SelectNodes("//processing-instruction(\"xml-stylesheet\")")
				.Cast<XmlProcessingInstruction>();

			var sheetLocations = nodes.Select(x => GetHref(x));

			var notFound = usableFiles
				.Where(x => !sheetLocations.Any(s => s.Equals(x.Name, StringComparison.OrdinalIgnoreCase)));

			if (!notFound.Any()) return rawDocument;

			foreach (var sheet in notFound)
			{
				var stylesheet = doc.CreateProcessingInstruction("xml-stylesheet",
					"type='text/xsl' href='" + sheet.Name + "'");
				// Each insert goes directly after the first node, so two missing sheets A then B
				// end up in the order B, A.
				doc.InsertAfter(stylesheet, doc.FirstChild);
			}

			return doc.OuterXml;
		}

		/// <summary>
		/// An existing file is left untouched unless overwrite is set, and a missing directory is
		/// created.
		/// </summary>
		private static void CreateFile(string path, string contents, bool overwrite = false)
		{
			if (File.Exists(path))
			{
				if (overwrite)
					File.Delete(path);
				else
					return;
			}

			var dir = Path.GetDirectoryName(path);
			if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
			File.WriteAllText(path, contents);
		}

		protected string GetTempXmlFilePath()
		{
			return Path.Combine(GetTempDir(), GetTempXmlFileName());
		}

		/// <summary>
		/// Writes each sheet under its Name in targetDir; with overwrite false, a copy left by an
		/// earlier render is kept even if the source has changed since.
		/// </summary>
		protected static void CopySheetFiles(IEnumerable<StyleSheetFile> sheets, string targetDir, bool overwrite = false)
		{
			// Implicit overwrite flag for the purposes of copying related style resource files
			if (!Directory.Exists(targetDir)) Directory.CreateDirectory(targetDir);
			foreach (var sheet in sheets)
			{
				var targetPath = Path.Combine(targetDir, sheet.Name);
				if (File.Exists(targetPath))
				{
					if (overwrite)
					{
						File.Delete(targetPath);
					}
					else
					{
						continue;
					}
				}

				using (var strm = GetStream(sheet))
				using (var file = File.OpenWrite(targetPath))
				{
					strm.CopyTo(file);
				}
			}
		}

		/// <summary>
		/// ExternalFile reads Location as a file path and EmbeddedResource as a full manifest name
		/// in this assembly; the caller disposes the stream.
		/// </summary>
		protected static Stream GetStream(StyleSheetFile sheet)
		{
			switch (sheet.Source)
			{
				case SheetSource.ExternalFile:
					return File.OpenRead(sheet.Location);
				case SheetSource.EmbeddedResource:
					return Assembly.GetExecutingAssembly().GetManifestResourceStream(sheet.Location);
				default:
					throw new NotImplementedException(
						$"Handling for sheet source '{sheet.Source}' has not been implemented yet");
			}
		}

		/// <summary>
		/// Returns the text between href=" and the next double quote. For 'type="text/xsl"
		/// href="CDA.xslt"' the value starts at 16 + 6 = 22 and the closing quote is at 30, so
		/// Substring(22, 8) gives CDA.xslt. When there is no double-quoted href the result is
		/// empty.
		/// </summary>
		protected static string GetHref(XmlProcessingInstruction inst)
		{
			const string hrefConst = "href=\"";
			var contents = inst.Value;
			// 'type="text/xsl" href="CDA_GARRALIN.xsl"'
			var startidx = contents.IndexOf(hrefConst);
			if (startidx == -1) return string.Empty;
			startidx += hrefConst.Length;
			var endIdx = contents.IndexOf('"', startidx) - startidx;

			return contents.Substring(startidx, endIdx);
		}

		#endregion

		#region Utility

		/// <summary>
		/// Takes the first manifest name for which EndsWithI holds against '.' plus resourceName,
		/// so "CCD.xslt" matches a name ending in ".CCD.xslt". Name keeps the short form and
		/// Location the full name, and an unknown name throws KeyNotFoundException.
		/// </summary>
		protected StyleSheetFile FromResource(string resourceName, bool isStylesheet)
		{
			var qualifiedName = AssemblyResources
				.FirstOrDefault(x => x.EndsWithI("." + resourceName));
			if (qualifiedName == null)
				throw new KeyNotFoundException($"Could not locate assembly resource named '{resourceName}'");
			var fileType = isStylesheet ? SheetFileType.Style : SheetFileType.Supplemental;
			return new StyleSheetFile(resourceName, qualifiedName, fileType, SheetSource.EmbeddedResource);
		}

		/// <summary>
		/// Shared by every renderer and call, so sheet copies and temp documents from different
		/// renders meet here.
		/// </summary>
		protected virtual string GetTempDir()
		{
			return Path.GetTempPath() + "GARRALIN\\RPMSEHR\\CIR\\";
		}

		protected virtual string GetTempXmlFileName()
		{
			// A new GUID on each call keeps temp document names distinct, and the extension
			// matches the cleanup pattern.
			return Guid.NewGuid() + ".tmpxml";
		}

		#endregion

		private static string[] assemblyResources = null;
	}
}
