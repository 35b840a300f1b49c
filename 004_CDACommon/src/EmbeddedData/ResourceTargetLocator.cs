/*
 * Names the folder that embedded resources are unpacked to: a folder under the temp path, beside
 * the renderers' temp folder. The path ends with a backslash, so a file name can be appended.
 */
using System.IO;

namespace CDACommon.EmbeddedData
{
	public class ResourceTargetLocator : IResourceTargetLocator
	{
		public static string GetResourceTargetDir()
		{
			return Path.GetTempPath() + "GARRALIN\\RPMSEHR\\CIR\\Resources\\";
		}

		string IResourceTargetLocator.GetResourceTargetDir() => GetResourceTargetDir();
	}
}
