/*
 * Maps a document class string, compared exactly and case-sensitively, to a new renderer. The
 * version appears only in the error message, so for example "CDA" throws NotImplementedException.
 */
using System;
using CDACommon.Document;

namespace CDACommon.Render
{
	public static class RendererFactory
	{
		public static IRenderDocument<string> GetRenderer(string docClass, string docVersion)
		{
			switch (docClass)
			{
				case "CCDA":
					return new CCDARenderer();
				case "CCD":
					return new CCDRenderer();
				case "CCR":
					return new CCRRenderer();
			}
			throw new NotImplementedException("Document class has no renderer defined: '" + docClass + "' version '" + docVersion + "'");
		}

		public static IRenderDocument<string> GetRenderer(ICdaDocument doc)
		{
			return GetRenderer(doc.Class, doc.DocumentVersion);
		}
	}
}
