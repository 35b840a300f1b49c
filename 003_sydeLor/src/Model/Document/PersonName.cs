/*
 * Reads a CDA person name element into prefix, given, family and suffix parts and builds one
 * display string from them in the constructor.
 */
using System;
using System.Xml;
using CDACommon.Extensions;

namespace sydeLor.Model.Document
{
    public class PersonName
    {
        private readonly string rawText;

        public PersonName(XmlNode node)
        {
            if (node.Name != "name")
                throw new ArgumentException("Name can only be constructed from 'name' elements");

            rawText = node.InnerText;
            Prefix = node.Child("prefix")?.InnerText;
            Given = node.Child("given")?.InnerText;
            Family = node.Child("family")?.InnerText;
            Suffix = node.Child("suffix")?.InnerText;
            FormattedName = GetFormattedName();
        }

        public string Family { get; }
        public string FormattedName { get; }
        public string Given { get; }
        public string Prefix { get; }
        public string Suffix { get; }
        /// <summary>
        /// Joins the parts, collapses repeated spaces and trims spaces and commas from both ends:
        /// given "G" and family "F" with no prefix or suffix give " G F, ", then "G F". When every
        /// part is empty the trimmed text is empty, and the element's whole inner text is returned
        /// instead.
        /// </summary>
        private string GetFormattedName()
        {
            var fn = Prefix + " " + Given + " " + Family + ", " + Suffix;
            while (fn.Contains("  "))
            {
                fn = fn.Replace("  ", " ");
            }
            fn = fn.Trim(new char[] {' ', ','});
            if (String.IsNullOrEmpty(fn)) return rawText;
            return fn;
        }
    }
}
