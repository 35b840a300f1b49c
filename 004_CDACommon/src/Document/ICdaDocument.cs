/*
 * Read-only view of a clinical document: class, version, source and source XML.
 */
namespace CDACommon.Document
{
    public interface ICdaDocument
    {
        string Class { get; }
        string DocumentVersion { get; }
        string Source { get; }
        string SourceXml { get; }
    }
}
