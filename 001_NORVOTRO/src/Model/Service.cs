/*
 * Holds one consult or service row: its name, consult date, status and provider. Provider builds a
 * new StringId from the name and IEN on each read, and DateOfService and ServiceWhen both return
 * ConsultDate.
 */
namespace NORVOTRO.Model {
    using System;
    using System.Runtime.InteropServices;
    [ComVisible (false)]
    public class Service {
        public string ServiceName { get; set; }
        public DateTime ConsultDate { get; set; }
        public string Status { get; set; }
        public int ProviderIEN { get; set; }
        public string ProviderName { get; set; }
        public StringId Provider => new StringId (ProviderName, ProviderIEN);
        public DateTime DateOfService => ConsultDate;
        public DateTime ServiceWhen => ConsultDate;
    }
}
