/*
 * Renders documents with one embedded main stylesheet, CDA.xslt.
 */
using System.Collections.Generic;

namespace CDACommon.Render
{
	public class CDA1Renderer : XmlRendererBase
	{
		protected override IEnumerable<StyleSheetFile> ResolveStyleSheetFiles()
		{
			return new []
			{
				FromResource("CDA.xslt", true)
			};
		}
	}
}
