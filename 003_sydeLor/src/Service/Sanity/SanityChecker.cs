/*
 * Runs every section sanity check found in this assembly against a parsed document record and
 * returns one result per check. The checker instances are created once by reflection and reused.
 */
using sydeLor.Model.Document;
using CDACommon.Document;
using MSC.VC.Common.Service.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace sydeLor.Service.Sanity
{
    public static class SanityChecker
    {
        private static List<SanityCheckBase> _sanityCheckers;
        private static List<SanityCheckBase> SanityCheckers
        {
            get
            {
                // Built on first use: every type in this assembly that derives from
                // SanityCheckBase is created with its parameterless constructor. The list is then
                // kept for later calls.
                if (_sanityCheckers == null)
                {
                    _sanityCheckers = new List<SanityCheckBase>();

                    Assembly assembly = Assembly.GetExecutingAssembly();
                    var baseType = typeof(SanityCheckBase);
                    var types = assembly.GetTypes().Where(x => x.IsSubclassOf(baseType));
                    foreach (var type in types) _sanityCheckers.Add((SanityCheckBase)Activator.CreateInstance(type));
                }

                return _sanityCheckers;
            }
        }

        public static List<SanityCheckResult> Check(CdaDocumentRecord doc)
        {
            List<SanityCheckResult> result = new List<SanityCheckResult>();

            // A record with no parsed document, such as a PDF or a failed load, gives an empty
            // list.
            if (doc.xDoc != null)
            {
                foreach (var c in SanityCheckers) result.Add(c.Check(doc));
            }

            return result;
        }
    }
}
