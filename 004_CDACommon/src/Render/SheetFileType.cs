/*
 * Tells a main style sheet apart from a supplemental sheet file.
 */
namespace CDACommon.Render
{
	public enum SheetFileType
	{
		Style,
		Supplemental
	}
}
