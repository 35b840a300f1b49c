/*
 * Writes an embedded resource of an assembly to a file named as the resource in a folder.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using CDACommon.Extensions;

namespace CDACommon.EmbeddedData
{
	public static class ResourceExtractor
	{
		/// <summary>
		/// Writes the resource whose manifest name ends with name (for example
		/// "Resources.schematron.zip") to dir + name, creating dir. An existing file is kept unless
		/// overwrite is set; a name the assembly does not hold writes nothing.
		/// </summary>
		public static void ExtractResource(string name, string dir, Assembly assembly, bool overwrite)
		{
			var target = Path.Combine(dir, name);
			if (File.Exists(target) && !overwrite) return;
			var resource = assembly.GetManifestResourceNames().FirstOrDefault(x => x.EndsWithI(name));
			if (resource == null) return;
			Directory.CreateDirectory(dir);
			using (var source = assembly.GetManifestResourceStream(resource))
			using (var file = File.Create(target))
			{
				source.CopyTo(file);
			}
		}
	}
}
