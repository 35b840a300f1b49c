/*
 * Reads a named parameter as a string or a list, with the level defaulting to "ALL".
 */
using System.Collections.Generic;

namespace sydeLor.Util
{
    public interface IXParRepository
    {
        string GetString(string parName, string parLevel = "ALL");
        IList<string> GetList(string parName, string parLevel = "ALL");
    }
}
