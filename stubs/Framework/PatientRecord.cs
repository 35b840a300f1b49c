// Stand-in for the rest of the host's context that the reconciliation part reads: the patient's
// health record number (setting patient.hrn), the session's UnregisterObject, the encounter's
// Prepare() and the user's NoOrdering (setting user.noordering).
namespace CSS_Patient
{
    public partial interface ICSS_Patient
    {
        string HRN { get; }
    }

    public partial class Patient
    {
        public string HRN => StandIn.HostContext.Text("patient.hrn");
    }
}

namespace CIA_CSS
{
    public partial interface ICSS_Session
    {
        void UnregisterObject(object component);
    }

    public partial class CSS_SessionClass
    {
        public void UnregisterObject(object component)
        {
            lock (_registered)
                _registered.Remove(component);
        }
    }
}

namespace CSS_Encounter
{
    public partial interface ICSS_Encounter
    {
        bool Prepare();
    }

    public partial class Encounter
    {
        /// <summary>Asks the user to choose the visit again (here: the visit stands as the settings give it).</summary>
        public bool Prepare() => Prepared;
    }
}

namespace CSS_User
{
    public partial interface ICSS_User
    {
        bool NoOrdering { get; }
    }

    public partial class User
    {
        /// <summary>The user may not enter orders (setting user.noordering=true).</summary>
        public bool NoOrdering => StandIn.HostContext.Text("user.noordering") == "true";
    }
}
