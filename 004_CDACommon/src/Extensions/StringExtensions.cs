/*
 * String comparisons that ignore case.
 */
using System;

namespace CDACommon.Extensions
{
	public static class StringComparisonExtensions
	{
		/// <summary>
		/// A null string gives false, not an exception; letters compare ordinally, ignoring case.
		/// </summary>
		public static bool EndsWithI(this string me, string value)
		{
			return me != null && me.EndsWith(value, StringComparison.OrdinalIgnoreCase);
		}
	}
}
