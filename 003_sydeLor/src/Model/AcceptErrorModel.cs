/*
 * Holds one failed accept action (section, item, action and error text), set only in the
 * constructor, and formats it as a short multi-line message.
 */
namespace sydeLor.Model
{
    public class AcceptErrorModel
    {
        public string Action { get; private set; }
        public string ErrorMessage { get; private set; }
        public string ItemName { get; private set; }
        public string Section { get; private set; }

        public AcceptErrorModel(string section, string itemName, string action, string errorMessage)
        {
            Section = section;
            ItemName = itemName;
            Action = action;
            ErrorMessage = errorMessage;
        }

        public override string ToString()
        {
            var section = "";
            // Plural section names become singular labels. Any other section yields an empty
            // label, so the message starts with ': '. Example: Allergies and Penicillin give
            // 'Allergy: Penicillin', followed by the Action and Error lines.
            switch (Section)
            {
                case "Problems":
                    section = "Problem";
                    break;
                case "Allergies":
                    section = "Allergy";
                    break;
                case "Medications":
                    section = "Medication";
                    break;
                default:
                    break;
            }
            return section + ": " + ItemName + "\nAction: " + Action + "\nError: " + ErrorMessage + "\n";
        }
    }
}
