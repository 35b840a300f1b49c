/*
 * Attribute that holds a display string, given either to the constructor or set later through its
 * property.
 */
using System;

namespace sydeLor.Views.Medications
{
    public class DisplayStringAttribute : Attribute
    {
        public string DisplayString { get; set; }
        public DisplayStringAttribute(string displayString)
        {
            DisplayString = displayString;
        }

        public DisplayStringAttribute()
        {
            
        }
    }
}
