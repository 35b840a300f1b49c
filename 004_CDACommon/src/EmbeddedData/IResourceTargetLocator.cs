/*
 * Supplies a single directory path, as a string, for resource targets.
 */
namespace CDACommon.EmbeddedData
{
    public interface IResourceTargetLocator
    {
        string GetResourceTargetDir();
    }
}
