/*
 * Base for one section's sanity check. Subclasses supply the section name, the section node, its
 * entry nodes and two rule sets. Check runs the section rules once against the whole section, then
 * every entry rule on each entry in turn. Each rule's children run only if the rule passes.
 * Failures and exceptions are both collected as messages in one SanityCheckResult.
 */
using sydeLor.Model.Document;
using CDACommon.Extensions;
using MSC.VC.Common.Extensions;
using MSC.VC.Common.Service.Logging;
using System;
using System.Collections.Generic;
using System.Xml;
using CDACommon.Debug;

namespace sydeLor.Service.Sanity
{
    [System.Diagnostics.DebuggerDisplay("{SectionName}")]
    public abstract class SanityCheckBase
    {
        protected abstract string SectionName { get; }

        protected abstract EntrySanityCheckRule[] EntryRules { get; }
        protected abstract SectionSanityCheckRule[] SectionRules { get; }

        public virtual SanityCheckResult Check(CdaDocumentRecord cda)
        {
            SanityCheckResult result = new SanityCheckResult(SectionName);
            // The section and entries are looked up once and shared by all rules.
            XmlNode section = GetSection(cda);
            List<XmlNode> entries = GetEntries(cda);

            // Section rules are skipped when the section is missing. Entry rules are skipped when
            // entries is null, and an empty list runs none.
            if (section != null && SectionRules != null)
            {
                foreach (var r in SectionRules)
                {
                    PerformCheck(r, result, cda, section, entries);
                }
            }
            if (entries != null && EntryRules != null)
            {
                for (int i = 0; i < entries.Count; i++)
                {
                    XmlNode entry = entries[i];
                    foreach (var r in EntryRules) PerformCheck(r, result, entry, i);
                }
            }
           
            return result;
        }

        protected abstract XmlNode GetSection(CdaDocumentRecord cda);

        protected abstract List<XmlNode> GetEntries(CdaDocumentRecord cda);

        /// <summary>
        /// A failing rule adds its message only when ErrorOnFailure is set, and its children are
        /// never checked. An exception becomes an error line naming the rule type, so one faulty
        /// rule does not stop the others.
        /// </summary>
        private void PerformCheck(SectionSanityCheckRule rule, SanityCheckResult result, CdaDocumentRecord cda, XmlNode section, List<XmlNode> entries)
        {
            try
            {
                if (rule.IsErrorState(cda, section, entries, out string errMsg))
                {
                    if (rule.ErrorOnFailure)
                    {
                        LogService.Debug($"Sanity check failure in " + SectionName + ": " + errMsg);
                        result.Errors.Add(errMsg);
                    }
                }
                else if (rule.Children != null)
                {
                    foreach (var c in rule.Children) PerformCheck(c, result, cda, section, entries);
                }
            } 
            catch (Exception e)
            {
                LogService.Debug("Error in section sanity check - " + rule.GetType().Name + ". RuleAlias: '" + rule.RuleAlias + "'\n" + e.Unroll());
                result.Errors.Add("Error while performing section sanity check '" + rule.GetType().Name + "': " + e.GetType().Name + " - " + e.Message);
            }
        }

        /// <summary>
        /// Same gating as the section overload. Messages are prefixed with the section name and
        /// entry index, so a failure on the third entry reads "Name[2]: message".
        /// </summary>
        private void PerformCheck(EntrySanityCheckRule rule, SanityCheckResult result, XmlNode entry, int index)
        {
            try
            {
                if (rule.IsErrorState(entry, out string errMsg))
                {
                    if (rule.ErrorOnFailure)
                    {
                        LogService.Debug($"Sanity check failure in {SectionName}[{index}]: {errMsg}");
                        result.Errors.Add($"{SectionName}[{index}]: {errMsg}");
                    }
                }
                else if (rule.Children != null)
                {
                    foreach (var c in rule.Children) PerformCheck(c, result, entry, index);
                }
            }
            catch (Exception e)
            {
                LogService.Debug($"Error in {SectionName}[{index}] entry sanity check - {rule.GetType().Name}. RuleAlias: '{rule.RuleAlias}'\n" + e.Unroll());
                result.Errors.Add($"Error while performing {SectionName}[{index}] entry sanity check '{rule.GetType().Name}': {e.GetType().Name} - {e.Message}");
            }
        }
    }
}
