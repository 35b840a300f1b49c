// Stand-in for the host's SNOMED CT lookup service (BEHSNMDSvc, ProgId BEHSNMDSVC.SNMDSVC). Where
// the service shows its search dialog and returns the concept the user picks, this one picks the
// first concept of a small data file that matches what is asked for, or answers "" (nothing
// picked). Data file: setting HOST_SNOMED (default snomed.txt beside the program), one concept a
// line as the service returns it:
// DescID^ConceptID^Description^ICD^Laterality^DisplayLaterality^DefaultStatus^Episodicity
// ('#' starts a comment line).
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using MSC.VC.Common;

namespace BEHSNMDSvc
{
    [ProgId("BEHSNMDSVC.SNMDSVC")]
    public class SNMDSVC
    {
        /// <summary>The search dialog without a search text: the first concept.</summary>
        public string Execute() => Pick(c => true);

        /// <summary>The first concept whose description holds the text.</summary>
        public string Execute(string ValueToSearch) => Pick(c => c.Piece("^", 3).IndexOf(ValueToSearch ?? "", StringComparison.OrdinalIgnoreCase) >= 0);

        /// <summary>The first concept mapped to the ICD code.</summary>
        public string ExecuteICD9toSNMD(string ValueToSearch, string Defaults, string Selected) => Pick(c => c.Piece("^", 4).Equals(ValueToSearch ?? "", StringComparison.OrdinalIgnoreCase));

        public string ExecuteLaterality(string ValueToSearch, bool EnableLaterality) => Execute(ValueToSearch);

        /// <summary>The concept with the selected description id, else the first.</summary>
        public string ExecuteSubList(string Defaults, string Selected) => ExecuteSubList(Defaults, Selected, "");

        /// <summary>The concept with the selected description id, else the first whose description holds the text.</summary>
        public string ExecuteSubList(string Defaults, string Selected, string ValueToSearch)
        {
            var selected = string.IsNullOrEmpty(Selected) ? "" : Pick(c => c.Piece("^", 1) == Selected);
            return selected != "" ? selected : Execute(ValueToSearch);
        }

        private static string Pick(Func<string, bool> match)
        {
            var path = Environment.GetEnvironmentVariable("HOST_SNOMED");
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "snomed.txt");
            if (!File.Exists(path))
                return "";
            return File.ReadAllLines(path).Where(l => l.Trim() != "" && !l.StartsWith("#")).FirstOrDefault(match) ?? "";
        }
    }
}
