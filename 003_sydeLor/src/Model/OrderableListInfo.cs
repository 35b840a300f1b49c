/*
 * Pairs an orderable list's IEN with its item count, bounding search paging.
 */
namespace sydeLor.Model
{
    public class OrderableListInfo
    {
        public int ListIen { get; set; }

        public int Count { get; set; }
    }
}
