/*
 * Renders documents with one embedded main stylesheet, CCR.xslt.
 */
using System.Collections.Generic;

namespace CDACommon.Render
{
	public class CCRRenderer : XmlRendererBase
	{
		protected override IEnumerable<StyleSheetFile> ResolveStyleSheetFiles()
		{
			return new[]
			{
				FromResource("CCR.xslt", true)
			};
		}
	}
}
