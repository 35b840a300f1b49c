/*
 * Defines rules that check a single XML entry node and give back an error message when it fails.
 * XmlPathRequiredRule fails only when none of its relative paths finds a node under the entry. Its
 * message comes from CustomMessage, then RuleAlias with the path list, then the path list alone.
 * SanityCheckBase runs these rules on each entry of a section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CDACommon.Extensions;
using MSC.VC.Common.Extensions;
using MSC.VC.Common.Service.Logging;

namespace sydeLor.Service.Sanity
{
    public abstract class EntrySanityCheckRule : SanityCheckRule
    {
        /// <summary>
        /// Child rules are checked only when this rule passes, so they can rely on what it
        /// verified.
        /// </summary>
        public List<EntrySanityCheckRule> Children { get; set; }

        protected EntrySanityCheckRule()
        {
        }

        /// <summary>
        /// Returns true when the entry fails. The message set on a true result is what gets
        /// recorded in the check result.
        /// </summary>
        public abstract bool IsErrorState(XmlNode entry, out string errorMessage);
    }

    public class XmlPathRequiredRule : EntrySanityCheckRule
    {
        /// <summary>
        /// In Fast mode the path is rewritten and passed to the Child extension; in any other mode
        /// it is run as XPath through SelectSingleNode relative to the entry.
        /// </summary>
        public XmlQueryMode QueryMode = XmlQueryMode.Fast;

        private string[] XmlPaths;

        /// <summary>
        /// At least one path is required. The order of the paths matters only for the message.
        /// </summary>
        public XmlPathRequiredRule(params string[] xmlPaths)
        {
            if (xmlPaths.Length == 0) throw new ArgumentException("At least one relative XML path must be defined.");
            XmlPaths = xmlPaths;
        }

        public override bool IsErrorState(XmlNode entry, out string errorMessage)
        {
            // The rule fails only when every path is missing. With paths "a" and "b", an entry
            // that has only "b" passes.
            if (XmlPaths.All(path => FindNode(entry, path) == default))
            {
                string pathsString = string.Join(", ", XmlPaths);
                errorMessage = CustomMessage ??
                    (RuleAlias != null ? $"Missing XML Data: {RuleAlias} ({pathsString})" : $"Missing XML Data: {pathsString}");
                return true;
            }
            else
            {
                errorMessage = default;
                return false;
            }
        }

        private XmlNode FindNode(XmlNode node, string query)
        {
            if (QueryMode == XmlQueryMode.Fast)
            {
                string xp = FormatQuickQuery(query, node);
                return node.Child(xp);
            }
            return node.SelectSingleNode(query);
        }

        /// <summary>
        /// Turns a path into a relative one. A path without a leading slash is kept as is. Given
        /// node name "entry", "/entry/act/code" becomes "act/code" (the second slash is at index 6,
        /// so the cut starts at 7). Any other rooted path just loses its first slash, so
        /// "/act/code" becomes "act/code".
        /// </summary>
        private string FormatQuickQuery(string baseQuery, XmlNode targetNode)
        {
            string finalStr = "";
            if (!baseQuery.StartsWith("/")) finalStr = baseQuery;
            else if (baseQuery.StartsWith($"/{targetNode.Name}")) finalStr = baseQuery.Substring(baseQuery.IndexOf('/', 1) + 1);
            else finalStr = baseQuery.Substring(1);
            return finalStr;
        }
    }
}
