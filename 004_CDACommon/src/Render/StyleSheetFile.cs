/*
 * Describes one stylesheet file: Name is used as its temp file name and href, and Location is
 * where GetStream reads it.
 */
namespace CDACommon.Render
{
	public class StyleSheetFile
	{
		public StyleSheetFile(string name, string location, SheetFileType fileType, SheetSource source)
		{
			Name = name;
			Location = location;
			FileType = fileType;
			Source = source;
		}

		public string Name { get; set; }
		public string Location { get; set; }
		public SheetFileType FileType { get; set; }
		public SheetSource Source { get; set; }
	}
}
