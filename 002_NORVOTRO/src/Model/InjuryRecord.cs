/*
 * Holds one injury entry: cause, code, place, episodicity, an onset time and a record date. Both
 * constructors fill Date from VCInit.VCSession().HostDateTime. The parameterless one fills Onset
 * the same way, while the full one takes Onset from the caller, so a record made by it can have an
 * onset well before its Date.
 */
using System;

using MSC.VC.Common;

namespace NORVOTRO.Model
{
    public class InjuryRecord
    {
        private string _cause;
        public string Cause
        {
            get { return _cause; }
            set { _cause = value; }
        }
        private string _code;
        public string Code
        {
            get { return _code; }
            set { _code = value; }
        }
        private string _place;
        public string Place
        {
            get { return _place; }
            set { _place = value; }
        }
        private string _episodicity;
        public string Episodicity
        {
            get { return _episodicity; }
            set { _episodicity = value; }
        }

        /// <summary>
        /// Defaults to VCInit.VCSession().HostDateTime
        /// </summary>
        private DateTime? _date;
        public DateTime? Date
        {
            get { return _date; }
            set { _date = value; }
        }

        /// <summary>
        /// Defaults to VCInit.VCSession().HostDateTime
        /// </summary>
        private IPDate _onset;
        public IPDate Onset
        {
            get { return _onset; }
            set { _onset = value; }
        }

        /// <summary>What the injury is associated with.</summary>
        public string AssociatedWith { get; set; }

        /// <summary>The visit the injury was recorded on.</summary>
        public int VisitIEN { get; set; }

        public InjuryRecord()
        {
            // HostDateTime is read in two separate calls, one for each field.
            Date = VCInit.VCSession().HostDateTime;
            var today = VCInit.VCSession().HostDateTime;
            Onset = new IPDate(today.Year, today.Month, today.Day);
        }

        public InjuryRecord(string cause, string code, string place, string episodicity, IPDate onset)
        {
            Cause = cause;
            Code = code;
            Place = place;
            Episodicity = episodicity;
            Onset = onset;
            // Date is always stamped here and never taken from the arguments.
            Date = VCInit.VCSession().HostDateTime;
        }
    }
}
