/*
 * Holds one section's title and the error messages gathered for it; Errors starts empty and cannot
 * be replaced.
 */
using System.Collections.Generic;

namespace sydeLor.Service.Sanity
{
    [System.Diagnostics.DebuggerDisplay("{Title} ({Errors.Count})")]
    public class SanityCheckResult
    {
        public List<string> Errors { get; private set; } = new List<string>();

        public SanityCheckResult(string title)
        {
            Title = title;
        }

        public string Title { get; set; }
    }
}
