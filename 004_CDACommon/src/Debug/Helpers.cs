/*
 * Reads source lines for exception reports.
 */
using System.IO;
using System.Linq;

namespace CDACommon.Debug
{
	public static class Helpers
	{
		/// <summary>
		/// The trimmed text of the 1-based line of a source file, or an empty string when the file
		/// is not on this machine or has no such line.
		/// </summary>
		public static string GetCodeLine(int line, string file)
		{
			if (line < 1 || string.IsNullOrEmpty(file) || !File.Exists(file)) return string.Empty;
			return File.ReadLines(file).Skip(line - 1).FirstOrDefault()?.Trim() ?? string.Empty;
		}
	}
}
