// Stand-in for the shared BEH spell checker (BEHSpellCheck.SpellCheckClass): checks Text against a
// Hunspell dictionary (the WeCantSpell.Hunspell package; Debian's hunspell-en-us by default, the
// setting HOST_SPELL_DICTIONARY names another .dic beside its .aff) and offers, through the
// stand-in's message dialogs (StandIn.Dialogs), the first suggestion for each unknown word.
// Enabled while the dictionary is there.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using WeCantSpell.Hunspell;

namespace BEHSpellCheck
{
    public class SpellCheckClass
    {
        private static WordList _words;

        private static string Dictionary
        {
            get
            {
                var setting = Environment.GetEnvironmentVariable("HOST_SPELL_DICTIONARY");
                return string.IsNullOrEmpty(setting) ? "/usr/share/hunspell/en_US.dic" : setting;
            }
        }

        public bool Enabled => File.Exists(Dictionary) && File.Exists(Path.ChangeExtension(Dictionary, ".aff"));

        public string Text { get; set; }

        public void SpellCheck()
        {
            if (_words == null)
                _words = WordList.CreateFromFiles(Dictionary);
            Text = Regex.Replace(Text ?? "", @"[A-Za-z]+('[A-Za-z]+)?", match =>
            {
                if (_words.Check(match.Value))
                    return match.Value;
                var suggestion = _words.Suggest(match.Value).FirstOrDefault();
                if (suggestion == null)
                {
                    StandIn.Dialogs.Show("'" + match.Value + "' is not in the dictionary.", "Spell Check", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return match.Value;
                }
                return StandIn.Dialogs.Show("'" + match.Value + "' is not in the dictionary.\r\nReplace it with '" + suggestion + "'?", "Spell Check",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes ? suggestion : match.Value;
            });
            StandIn.Dialogs.Show("The spell check is complete.", "Spell Check", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
