/*
 * Common settings for section and entry sanity rules: whether a failure is recorded, an alias for
 * the message, and an override message.
 */
using sydeLor.Model.Document;
using CDACommon.Document;
using MSC.VC.Common.Service.Logging;

namespace sydeLor.Service.Sanity
{
    public abstract class SanityCheckRule
    {
        /// <summary>
        /// When false, a failing rule records nothing, but its children are still skipped.
        /// </summary>
        public bool ErrorOnFailure { get; set; } = true;

        /// <summary>
        /// If specified, the error message will append the rule alias to the rule's base name.
        /// </summary>
        public virtual string RuleAlias { get; set; }

        /// <summary>
        /// Setting this will overwrite anything the rule implementation has for that error code.  Avoid
        /// using this where possible.
        /// </summary>
        public virtual string CustomMessage { get; set; }

        protected SanityCheckRule()
        {
        }
    }
}
