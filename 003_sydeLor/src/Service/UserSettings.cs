/*
 * Shows inactive records only in a debug session; the setter is empty, so assigning the property
 * changes nothing.
 */
using CDACommon.Debug;

using CDACommon.VueCentric;
using System.Xml.Serialization;

namespace sydeLor.Service
{
    public static class UserSettings
    {

        public static bool CirPaneShowInactiveRecords
        {
            get
            {
                if (DebugUtil.IsDebugSession) return true;
                return false;
            }
            set { }
        }

    }
}
