/*
 * Plain data holder for the fields of a medication order renewal: the order, pharmacy, pickup,
 * refills, start and stop times and comments.
 */
using System.Collections.Generic;

namespace sydeLor.Model.Medications
{
    public class MedsOrderRenewalFields
    {
        public int BaseType { get; set; }

        public bool CMF { get; set; }

        public string Comments { get; set; }

        public MedsOrder Order { get; set; }

        /// <summary>
        /// Read-only property over one list made with the object; callers add order checks to it
        /// but cannot replace it.
        /// </summary>
        public IList<string> OrderChecks => _orderChecks;

        public string OrderText { get; set; }

        public int Pharmacy { get; set; }

        public string PharmacyName { get; set; }

        public string Pickup { get; set; }

        public int Refills { get; set; }

        public string StartTime { get; set; }

        public string StopTime { get; set; }

        private readonly IList<string> _orderChecks = new List<string>();
    }
}
