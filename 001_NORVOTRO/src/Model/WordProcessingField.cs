/*
 * Holds multi-line text in one StringBuilder: Value reads and replaces the whole text, and AddRow
 * appends to it.
 */
namespace NORVOTRO.Model {
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    [ComVisible (false)]
    public class WordProcessingField {
        private readonly StringBuilder _stringBuilder = new StringBuilder ();
        private static readonly string[] NewLine = new[] { Environment.NewLine };

        public override string ToString () {
            return Value;
        }

        public string Value {
            get { return _stringBuilder.ToString (); }
            set {
                _stringBuilder.Remove (0, _stringBuilder.Length);
                _stringBuilder.Append (value);
            }
        }

        public void AddRow (string row) {
            _stringBuilder.AppendLine (row);
        }

        public string[] GetRows () {
            // AddRow ends every row with a newline, so rows "a" and "b" read back as "a", "b" and
            // a final empty row.
            return Value.Split (NewLine, StringSplitOptions.None);
        }
    }
}
