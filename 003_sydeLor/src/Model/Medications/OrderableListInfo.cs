/*
 * Pairs a list IEN with a Count value.
 */
namespace sydeLor.Model.Medications
{
    public class OrderableListInfo
    {
        public int Count { get; set; }

        public int ListIen { get; set; }
    }
}
