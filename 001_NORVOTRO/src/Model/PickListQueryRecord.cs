/*
 * Gathers the filters for a pick-list lookup: the list itself, provider, clinic stop, provider
 * class, location, a date window and a hit cap. Its plain public fields are set by the caller and
 * raise no notifications.
 */
using System;
using System.Runtime.InteropServices;
using MSC.VC.Common;
namespace NORVOTRO.Model
{
    [ComVisible(false)]
    public class PickListQueryRecord
    {
        public PickListRecord PickList;
        public StringId Provider;
        public StringId ClinicStop;
        public StringId ProviderClass;
        public StringId HospitalLocation;
        public DateTime StartDate;
        public DateTime EndDate;
        public int MaxHits;

        public PickListQueryRecord()
        {
            PickList = new PickListRecord();
            Provider = new StringId("", 0);
            ClinicStop = new StringId("", 0);
            ProviderClass = new StringId("", 0);
            HospitalLocation = new StringId("", 0);
            // The default window is the year before the session host's current date-time:
            // StartDate is 365 days before the host time, and EndDate is the host time. MaxHits
            // defaults to 500.
            StartDate = VCInit.VCSession().HostDateTime.Subtract(new TimeSpan(365, 0, 0, 0));
            EndDate = VCInit.VCSession().HostDateTime;
            MaxHits = 500;
        }
    }
}
