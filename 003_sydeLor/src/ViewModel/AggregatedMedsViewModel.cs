/*
 * Plain data row pairing a medication with its source and details text.
 */
namespace sydeLor.ViewModel
{
    public class AggregatedMedsViewModel
    {
        public string MedicationSource { get; set; }

        public string Medication { get; set; }

        public string Details { get; set; }
    }
}
