// Stand-in for the shared BEH data-access helpers (MDAOFunctions): the kinds of data the choosers
// offer, and RPCGlobal, which reads a server reply as sections of lines.
using System;
using System.Collections.Specialized;
using System.Linq;
using MSC.VC.Common;

namespace GalvoZa.BEH
{
    public class MDAOFunctions
    {
        public enum ChooserDataType
        {
            Community,
            Provider,
            MHSSDrugsofAbuse,
            MHSSNamedDrugs
        }

        /// <summary>
        /// Calls rpc with ien through the host's session; the reply is split at delim into sections,
        /// each a collection of its lines (split at crlf). An empty reply gives no section.
        /// </summary>
        public StringCollection[] RPCGlobal(string rpc, string ien, string delim, string crlf)
        {
            var reply = VCInit.CallRPCStr(rpc, ien);
            if (reply == "")
                return new StringCollection[0];
            return reply.Split(new[] { delim }, StringSplitOptions.None).Select(section =>
            {
                var lines = new StringCollection();
                lines.AddRange(section.Split(new[] { crlf }, StringSplitOptions.None));
                return lines;
            }).ToArray();
        }
    }
}
