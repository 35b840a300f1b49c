/*
 * Plain holder for one visit's values: its IEN, location and provider as name-id pairs, lock and
 * inpatient flags, visit string and date.
 */
namespace NORVOTRO.Model {
    using System;
    using System.Runtime.InteropServices;

    [ComVisible (false)]
    public class Visit {
        public int IEN { get; set; }
        public StringId Location { get; set; }
        public StringId Provider { get; set; }
        public bool IsLocked { get; set; }
        public string VisitStr { get; set; }
        public bool IsInpatient { get; set; }
        public DateTime ResolvedVisitDate { get; set; }
    }
}
