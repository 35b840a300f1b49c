/*
 * Base for rules that judge a whole document section at once rather than one entry, optionally
 * with nested child rules.
 */
using sydeLor.Model.Document;
using System.Collections.Generic;
using System.Xml;

namespace sydeLor.Service.Sanity
{
    /// <summary>
    /// Implementations signal an error by returning true with a filled errorMessage;
    /// AllergiesHaveCausativeAgentRule returns false with a null message when nothing is wrong.
    /// </summary>
    public abstract class SectionSanityCheckRule : SanityCheckRule
    {
        /// <summary>
        /// Child rules that must pass in order for this rule
        /// to evaluate.
        /// </summary>
        public List<SectionSanityCheckRule> Children { get; set; }

        /// <summary>
        /// this implementation must override this method, evaluate document state, and
        /// determine whether the rule is matching any error state. 
        /// </summary>
        /// <param name="cda"></param>
        /// <param name="section"></param>
        /// <param name="entries"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public abstract bool IsErrorState(CdaDocumentRecord cda, XmlNode section, List<XmlNode> entries, out string errorMessage);
    }
}
