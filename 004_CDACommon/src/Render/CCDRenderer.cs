/*
 * Renders documents with one embedded main stylesheet, CCD.xslt.
 */
using System.Collections.Generic;

namespace CDACommon.Render
{
	public class CCDRenderer : XmlRendererBase
	{
		protected override IEnumerable<StyleSheetFile> ResolveStyleSheetFiles()
		{
			return new[]
			{
				FromResource("CCD.xslt", true)
			};
		}
	}
}
