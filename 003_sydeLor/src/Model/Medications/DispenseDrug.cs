/*
 * Builds a drug reference from split record fields. Field 0, with 'i' characters trimmed from both
 * ends, becomes IEN. Field 3 becomes Name, so at least four fields are required.
 */
namespace sydeLor.Model.Medications
{
    public class DispenseDrug
    {
        public DispenseDrug(string[] mRecordParts)
        {
            this.IEN = mRecordParts[0].Trim('i');
            this.Name = mRecordParts[3];
        }
        public string IEN { get; set; }
        public string Name { get; set; }
    }
}
