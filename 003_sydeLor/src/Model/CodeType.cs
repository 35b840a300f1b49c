/*
 * A coded value of a pick list (allergy types, reactions, severities, pickup routings ...): its
 * entry number, code and name; it shows as its name.
 */
namespace sydeLor.Model
{
    public class CodeType
    {
        public string IEN { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public override string ToString() => Name;
    }
}
