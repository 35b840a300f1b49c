/*
 * Pairs a laterality's display text with its concept ID, and both raise change notifications
 * through BaseModel. The parameterless constructor gives a blank choice, and the string
 * constructor parses a packed row.
 */
using System.Runtime.InteropServices;
using NORVOTRO.Base;
using NORVOTRO.Util;
namespace NORVOTRO.Model
{
    [ComVisible(false)]
    public class LateralityRecord : BaseModel
    {
        public string SNOMEDConceptID
        {
            get
            {
                return _snomedConceptID;
            }
            set
            {
                _snomedConceptID = value;
                NotifyPropertyChanged("SNOMEDConceptID");
            }
        }

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
                NotifyPropertyChanged("Text");
            }
        }
        
        public LateralityRecord()
        {
            Text = "";
            SNOMEDConceptID = "";
        }

        /// <summary>
        /// Counting pieces from 1, "272741003|7771000~Laterality|Left" gives Text "Left" (third
        /// piece split on "|") and SNOMEDConceptID "272741003|7771000" (first piece split on "~").
        /// A null data string is not handled here.
        /// </summary>
        public LateralityRecord(string data)
        {
            Text = data.Piece("|", 3);
            SNOMEDConceptID = data.Piece("~", 1);
        }
        private string _snomedConceptID;
        private string _text;
    }
}
