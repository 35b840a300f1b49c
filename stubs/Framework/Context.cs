// Stand-in for the host's context objects (patient, encounter, user, site): plain objects whose
// values come from the host's settings file (StandIn.HostContext) or are set by a test.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CSS_Patient
{
    public partial interface ICSS_Patient
    {
        int Handle { get; set; }
        string Name { get; }
        int Age { get; }
        string Sex { get; }
        void Select();
    }

    public interface ICSS_PatientEvents
    {
        void Committed();
        string Pending(bool silent);
        void Canceled();
    }

    public partial class Patient : ICSS_Patient
    {
        public int Handle { get; set; }
        public string Name { get; set; } = "";
        public int Age { get; set; }
        public string Sex { get; set; } = "";

        /// <summary>The host's patient selection dialog: the stand-in keeps the patient it has.</summary>
        public void Select()
        {
        }
    }
}

namespace CSS_Encounter
{
    [Flags]
    public enum TxOptionFlags
    {
        txEncNotHospReturn = 1,
        VisitLocation = 2,
        VisitService = 4,
        VisitTypeCategory = 8,
        ForceEncConfirm = 16,
        NewEncAllowed = 32,
        UseCurrentDate = 64
    }

    public partial interface ICSS_Encounter
    {
        int Handle { get; }
        bool Prepare(TxOptionFlags flags);
    }

    public partial class Encounter : ICSS_Encounter
    {
        public int Handle { get; set; }

        /// <summary>Whether the host has a visit ready for data entry (setting encounter.prepared).</summary>
        public bool Prepared { get; set; } = true;

        public bool Prepare(TxOptionFlags flags)
        {
            return Prepared;
        }
    }
}

namespace CSS_User
{
    public partial interface ICSS_User
    {
        int Handle { get; }
        string Name { get; }
        bool HasKey(string key);
    }

    public partial class User : ICSS_User
    {
        public int Handle { get; set; }
        public string Name { get; set; } = "";
        public List<string> Keys { get; } = new List<string>();

        public bool HasKey(string key)
        {
            return Keys.Contains(key, StringComparer.OrdinalIgnoreCase);
        }
    }
}

namespace CSS_Site
{
    public partial interface ICSS_Site
    {
        int Handle { get; }
        string Name { get; }
    }

    public partial class Site : ICSS_Site
    {
        public int Handle { get; set; }
        public string Name { get; set; } = "";
    }
}

namespace StandIn
{
    /// <summary>
    /// The context the host hands the parts. Load reads a settings file of "key=value" lines
    /// (patient.handle, patient.name, patient.age, patient.sex, encounter.handle,
    /// encounter.prepared, user.handle, user.name, user.keys (comma list), site.handle, site.name);
    /// every line is also kept in Settings for the host's own use.
    /// </summary>
    public static partial class HostContext
    {
        public static CSS_Patient.Patient Patient { get; } = new CSS_Patient.Patient();
        public static CSS_Encounter.Encounter Encounter { get; } = new CSS_Encounter.Encounter();
        public static CSS_User.User User { get; } = new CSS_User.User();
        public static CSS_Site.Site Site { get; } = new CSS_Site.Site();
        public static Dictionary<string, string> Settings { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static void Load(string path)
        {
            Settings.Clear();
            foreach (var line in File.ReadAllLines(path))
            {
                var at = line.IndexOf('=');
                if (line.TrimStart().StartsWith("#") || at < 0)
                    continue;
                Settings[line.Substring(0, at).Trim()] = line.Substring(at + 1).Trim();
            }
            Patient.Handle = Int("patient.handle");
            Patient.Name = Text("patient.name");
            Patient.Age = Int("patient.age");
            Patient.Sex = Text("patient.sex");
            Encounter.Handle = Int("encounter.handle");
            Encounter.Prepared = Text("encounter.prepared") != "false";
            User.Handle = Int("user.handle");
            User.Name = Text("user.name");
            User.Keys.Clear();
            User.Keys.AddRange(Text("user.keys").Split(',').Select(k => k.Trim()).Where(k => k != ""));
            Site.Handle = Int("site.handle");
            Site.Name = Text("site.name");
            LoadVisit();
        }

        public static string Text(string key)
        {
            return Settings.TryGetValue(key, out var value) ? value : "";
        }

        private static int Int(string key)
        {
            int.TryParse(Text(key), out var value);
            return value;
        }
    }
}
