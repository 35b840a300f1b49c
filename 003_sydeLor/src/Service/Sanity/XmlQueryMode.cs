/*
 * How a sanity rule looks up a path under an entry: Fast walks child elements by name
 * (CDACommon's Child), XPath runs the path as XPath.
 */
namespace sydeLor.Service.Sanity
{
    public enum XmlQueryMode
    {
        XPath,
        Fast
    }
}
