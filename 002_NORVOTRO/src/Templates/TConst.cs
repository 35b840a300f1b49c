/*
 * Shared constants for template text: markers embedded in boilerplate, the field tag signatures,
 * the entry width limit and default names.
 */
namespace NORVOTRO.Templates
{
  public class TConst
  {
    public const string OBJ_MARKER = "^@@^";
    public const string DLG_PROP_MARKER = "^@=";
    public const string NO_TEXT_MARKER = "<@>";
    public const string NEW_TEMPLATE_FIELD = "NEW TEMPLATE FIELD";
    public const string CRLF = "\r\n";
    public const int MAX_ENTRY_WIDTH = 80;
    public const string FIELD_ID_DELIM = "`";
    public const char EOL_MARKER = '¶'; // char 182
    public const string NEW_LINE = "NL";

    public const string TEMPLATE_FIELD_BEGIN_SIG = "{FLD:";
    public const string TEMPLATE_FIELD_END_SIG = "}";

    public const string NEW_TEMPLATE_NAME = "New Template";

    public const string TEMPLATE_LOCKED_TEXT = "Template %s is currently being edited by another user.";

    /// <summary>
    /// Matches the IDs from GetNewFieldID, which are the backtick delimiter plus five digits.
    /// </summary>
    public const int FIELD_ID_LEN = 6;
  }
}
