/*
 * A provider: IEN and name.
 */
namespace NORVOTRO.Model
{
    public class ProviderRecord
    {
        public long IEN { get; set; }
        public string Name { get; set; }
    }
}
