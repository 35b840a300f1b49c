/*
 * Defines a fixed set of problem statuses as static instances built in the static constructor.
 * Each instance pairs an upper-case code with a display name, and all of them are indexed in a
 * dictionary keyed by lookup code. FromCode normalizes codes that contain PERSONAL or SOCIAL,
 * looks them up, and falls back to Episodic. ToString returns the display name, so an instance can
 * be bound directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORVOTRO.Model
{
    public class ProblemStatus
    {
        public static ProblemStatus Chronic { get; set; }
        public static ProblemStatus Subacute { get; set; }
        public static ProblemStatus Episodic { get; set; }
        public static ProblemStatus Social { get; set; }
        public static ProblemStatus Inactive { get; set; }
        public static ProblemStatus PersonalHx { get; set; }
        public static ProblemStatus RoutineAdmin { get; set; }
        /// <summary>Shown while a problem's details are still being read (not a code FromCode knows).</summary>
        public static ProblemStatus Loading { get; set; }
        /// <summary>No status (the reconciliation part's rows of document problems not added).</summary>
        public static ProblemStatus Empty { get; set; }

        /// <summary>
        /// Keys are the lookup codes FromCode matches against, compared exactly and
        /// case-sensitively by the default comparer.
        /// </summary>
        private static readonly Dictionary<string, ProblemStatus> _byCode;

        static ProblemStatus()
        {
            Chronic = new ProblemStatus("CHRONIC", "Chronic");
            Subacute = new ProblemStatus("SUB-ACUTE", "Sub-acute");
            Episodic = new ProblemStatus("EPISODIC", "Episodic");
            Social = new ProblemStatus("SOCIAL", "Social/Environmental");
            Inactive = new ProblemStatus("INACTIVE", "Inactive");
            PersonalHx = new ProblemStatus("PERSONHX", "Personal Hx");
            RoutineAdmin = new ProblemStatus("ROUTINE", "Routine/Admin");
            Loading = new ProblemStatus("LOADING", "Loading...");
            Empty = new ProblemStatus("", "");

            _byCode = new Dictionary<string, ProblemStatus>
                          {
                              {"CHRONIC", Chronic},
                              {"SUB-ACUTE", Subacute},
                              {"EPISODIC", Episodic},
                              {"SOCIAL", Social},
                              {"INACTIVE", Inactive},
                              {"PERSONALHX", PersonalHx},
                              {"ROUTINE", RoutineAdmin}
                          };
        }

        public string Name { get; set; }

        public string Code { get; set; }

        /// <summary>
        /// Returns Episodic for a null, empty or unknown code. Example: "PERSONAL HISTORY" contains
        /// PERSONAL, becomes PERSONALHX and maps to PersonalHx. Lower-case "social" fails the
        /// case-sensitive Contains and yields Episodic.
        /// </summary>
        public static ProblemStatus FromCode(string code)
        {
            ProblemStatus result = ProblemStatus.Episodic; // default
            if (code != null && (code.Contains("PERSONAL") || code == PersonalHx.Code))
                code = "PERSONALHX";
            // This check runs after the PERSONAL check, so a code containing both words ends up as
            // SOCIAL.
            if (code != null && code.Contains("SOCIAL"))
                code = "SOCIAL";
            if (code != null && code.Contains("ROUTINE"))
                code = "ROUTINE";
            if (!String.IsNullOrEmpty(code))
            {
                if (_byCode.Keys.Contains(code))
                {
                    result = _byCode[code];
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a new list on each call, so callers can modify it without touching the lookup
        /// table.
        /// </summary>
        public static IList<ProblemStatus> ToList()
        {
            return _byCode.Values.ToList();
        }

        /// <summary>
        /// Private, so only the static constructor creates instances.
        /// </summary>
        private ProblemStatus(string code, string name)
        {
            Name = name;
            Code = code;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
