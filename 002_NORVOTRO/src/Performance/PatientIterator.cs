/*
 * Collects a requested number of patient IENs by paging through the BEHOPTPL LISTALL RPC. GetIDs
 * parses the leading number of each returned line through _extractIds. It then uses the text after
 * the first '^' on the last line as the start point for the next page, and repeats until enough
 * IENs are gathered.
 */
using NORVOTRO.Model;
using CDACommon.VueCentric;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORVOTRO.Performance
{
    public static class PatientIterator
    {
        /// <summary>
        /// Returns a list of patient IEN(s), paging through the patient list.
        /// </summary>
        /// <param name="count">Number of patient IEN(s) to return</param>
        /// <returns></returns>
        public static List<int> GetIDs(int count)
        {
            var result = new List<int>(); // List type to return back
            var iterateFrom = ""; // Iterate from this DFN
            var rpcResult = RpcClient.CallString("BEHOPTPL LISTALL", iterateFrom, 1);
            do
            {
                var ids = _extractIds(rpcResult);
                if (ids.Length == 0) break;
                foreach (var id in ids)
                {
                    result.Add(id);
                    // This break leaves only the foreach; the do-while test then ends the paging
                    // once the count is reached.
                    if (result.Count == count) break;
                }


                var lastLine = _getLines(rpcResult).Last();
                // For a last line such as "42^ABC", the next page starts from "ABC".
                iterateFrom = lastLine.Substring(lastLine.IndexOf('^') + 1);
                rpcResult = RpcClient.CallString("BEHOPTPL LISTALL", iterateFrom, 1);
            } while (result.Count < count);


            return result;
        }
        private static int[] _extractIds(string rpcResult)
        {
            var lines = _getLines(rpcResult);
            var results = new int[lines.Length];
            // Each line must look like "42^...", because only the text before the first '^' is
            // parsed. A line without '^' makes Substring throw ArgumentOutOfRangeException, and
            // non-numeric text makes int.Parse throw FormatException.
            for (var i = 0; i < lines.Length; i++) results[i] = int.Parse( lines[i].Substring(0, lines[i].IndexOf('^')));
            return results;
        }
        private static string[]  _getLines(string rpcResult)
        {
            return  rpcResult.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
