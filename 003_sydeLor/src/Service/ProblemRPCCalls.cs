/*
 * Calls the problems-list remote procedure for one patient, splits the reply into lines, groups
 * consecutive lines into problem records and returns them sorted by description. GetNextRecords
 * shares the caller's loop index through a closure, so the caller's loop advances only as each
 * group is enumerated.
 */
namespace sydeLor.Service
{
    using CIA_CSS;
    using CSS_Patient;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Keys;
    using Model;
    using Model.Problems;
    using FENLEVEL.VC.Common;
    using ViewModel.Problems;

    public class ProblemRPCCalls
    {
        private static VisitContext _visitContext;

        static ProblemRPCCalls()
        {
            // Runs once, before the class is first used.
            _visitContext = VisitContext.Get();
        }

        public List<RpmsProblemRecord> GetRpmsProblemData(CIRPaneProblemViewModel cirPaneProblemViewModel, CSS_Session session, ICSS_Patient patient)
        {
            var ret = new List<RpmsProblemRecord>();
            try
            {
                var list = GetList(session.CallRPCList(RpcCalls.ProblemsList, new object[] { patient.Handle }));
                // There is no increment here: index moves only through the closure passed to
                // GetNextRecords, as ProblemRecord.FromRecords enumerates each group.
                for (int index = 0; index < list.Count;)
                {
                    var prob = ProblemRecord.FromRecords(this.GetNextRecords(list, index, () => ++index));
                    prob.Patient = new StringId(patient.Name, patient.Handle.ToString());
                    ret.Add(new RpmsProblemRecord(prob));
                }
            }
            catch (Exception)
            {
                throw;
            }

            // OrderBy is stable, so records with equal descriptions keep their reply order.
            return ret.OrderBy(c => c.Problem.SNOMEDCTDesc).ToList();
        }

        private static IList<string> GetList(string data)
        {
            var list = new ArrayList();
            data.CommaTextToList(list);
            // The cast yields a string array, which serves as the read-only line list that
            // GetNextRecords indexes.
            return (string[])list.ToArray(typeof(string));
        }

        /// <summary>
        /// Yields the line at index split on '^', then each following line until one starting with
        /// 'P' or the end of the list; for example "P^a", "x^b", "P^c" gives the groups [P,a],[x,b]
        /// and [P,c].
        /// </summary>
        private IEnumerable<string[]> GetNextRecords(IList<string> items, int index, Func<int> increment)
        {
            string[] ret;
            var more = false;
            do
            {
                ret = items[index].Split('^');
                yield return ret;
                index = increment();
                if (index < items.Count)
                {
                    if (items[index][0] == 'P')
                    {
                        more = true;
                    }
                    else
                    {
                        ret = items[index].Split('^');
                    }
                }
                else
                {
                    more = true;
                }
            } while (!more);
        }
    }
}
