// Stand-in for the rest of the host's context that the problem list reads: the encounter's visit
// (provider, location, date, inpatient flag, visit string), the patient's inpatient flag and the
// site's facility. Settings (context.ini): encounter.provider, encounter.providername,
// encounter.location, encounter.locationname, encounter.datetime (yyyy-MM-dd HH:mm; default now),
// encounter.inpatient (true/false), patient.inpatient, site.facility.
using System;
using System.Globalization;

namespace CSS_Encounter
{
    public partial interface ICSS_Encounter
    {
        int Provider { get; }
        string ProviderName { get; }
        int Location { get; }
        string LocationName { get; }
        DateTime DateTime { get; }
        bool Inpatient { get; }
        bool Prepared { get; }

        /// <summary>"location;FileMan date and time;category" (category I for inpatient, A for ambulatory).</summary>
        string VisitStr { get; }
    }

    public partial class Encounter
    {
        public int Provider { get; set; }
        public string ProviderName { get; set; } = "";
        public int Location { get; set; }
        public string LocationName { get; set; } = "";
        public DateTime DateTime { get; set; } = DateTime.Now;
        public bool Inpatient { get; set; }
        public string VisitStr => Location + ";" + MSC.VC.Common.DateFunctions.DateToFMDateStr(DateTime) + ";" + (Inpatient ? "I" : "A");
    }
}

namespace CSS_Patient
{
    public partial interface ICSS_Patient
    {
        bool IsInpatient { get; }
    }

    public partial class Patient
    {
        public bool IsInpatient { get; set; }
    }
}

namespace CSS_Site
{
    public partial interface ICSS_Site
    {
        string FacilityID { get; }
    }

    public partial class Site
    {
        public string FacilityID { get; set; } = "";
    }
}

namespace StandIn
{
    public static partial class HostContext
    {
        private static void LoadVisit()
        {
            int.TryParse(Text("encounter.provider"), out var provider);
            int.TryParse(Text("encounter.location"), out var location);
            Encounter.Provider = provider;
            Encounter.ProviderName = Text("encounter.providername");
            Encounter.Location = location;
            Encounter.LocationName = Text("encounter.locationname");
            Encounter.DateTime = DateTime.TryParseExact(Text("encounter.datetime"), "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : DateTime.Now;
            Encounter.Inpatient = Text("encounter.inpatient") == "true";
            Patient.IsInpatient = Text("patient.inpatient") == "true";
            Site.FacilityID = Text("site.facility");
        }
    }
}
