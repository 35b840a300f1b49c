/*
 * Says whether a sheet comes from an embedded resource or an external file.
 */
namespace CDACommon.Render
{
	public enum SheetSource
	{
		EmbeddedResource,
		ExternalFile
	}
}
