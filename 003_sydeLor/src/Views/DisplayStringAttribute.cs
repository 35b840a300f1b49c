/*
 * Attribute carrying a display string for the member it decorates, set through the constructor or
 * the DisplayString property.
 */
using System;

namespace sydeLor.Views
{
    public class DisplayStringAttribute : Attribute
    {
        private string _displayString;

        public string DisplayString
        {
            get { return _displayString; }
            set { _displayString = value; }
        }

        public DisplayStringAttribute(string display_string)
        {
            DisplayString = display_string;
        }

        public DisplayStringAttribute() { }

    }
}
