/*
 * String comparisons that ignore case.
 */
using System;

namespace CDACommon.Extensions
{
	public static class StringExtensions
	{
		public static bool EndsWithI(this string me, string value)
		{
			return me != null && me.EndsWith(value, StringComparison.OrdinalIgnoreCase);
		}
	}
}
