/*
 * Renders a raw document string, optionally limited to named sections.
 */
using System.Collections.Generic;

namespace CDACommon.Render
{
	public interface IRenderDocument<TResult>
	{
		TResult Render(string rawDocument, IEnumerable<string> sections = null);
	}
}
