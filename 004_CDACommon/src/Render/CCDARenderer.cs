/*
 * Renders documents with one embedded main stylesheet, CDA_GARRALIN.xsl.
 */
using System.Collections.Generic;

namespace CDACommon.Render
{
	public class CCDARenderer : XmlRendererBase
	{
		protected override IEnumerable<StyleSheetFile> ResolveStyleSheetFiles()
		{
			return new[]
			{
				FromResource("CDA_GARRALIN.xsl", true)
			};
		}
	}
}
