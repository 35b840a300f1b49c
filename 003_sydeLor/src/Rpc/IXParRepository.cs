/*
 * Reads a named parameter as a string or a list; the level defaults to "ALL".
 */
namespace sydeLor.Rpc
{
    using System.Collections.Generic;

    public interface IXParRepository
    {
        string GetString(string parName, string parLevel = "ALL");
        IList<string> GetList(string parName, string parLevel = "ALL");
    }
}
