/*
 * Renders a document into the same type T as its input, optionally limited to named sections,
 * where null means all of them.
 */
using System.Collections.Generic;

namespace CDACommon.Render
{
    public interface IRenderDocument<T>
    {
        /// <summary>Render document</summary>
        /// <param name="rawDocument">Raw document to render</param>
        /// <param name="sections">Only include the specified sections (when null all sections are rendered)</param>
        T Render(T rawDocument, IEnumerable<string> sections = null);
    }
}
