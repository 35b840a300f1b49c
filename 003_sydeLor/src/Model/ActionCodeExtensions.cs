/*
 * Extension methods sort the two reconciliation action enums, one for actions on the local record
 * and one for actions on items from the outside summary, and turn each code into display text. The
 * predicates answer four questions: whether a pair of codes excludes each other, whether an
 * outside action rules out any local one, whether an action places an order, and whether it
 * changes stored data. Each Text overload throws for a code it has no case for, so a new enum
 * member needs a case there.
 */
using System;

namespace sydeLor.Model
{
    public static class ActionCodeExtensions
    {
        /// <summary>
        /// True only when the local code is non-zero and the outside code is both non-zero and not
        /// Redundant. For example, a local Changed paired with an outside Redundant gives false.
        /// </summary>
        public static bool ExcludesCcdaCode(this RpmsActions code, CcdaActions ccdaCode)
        {
            return ccdaCode != 0 && ccdaCode != CcdaActions.Redundant && code != 0;
        }

        /// <summary>
        /// True for the three outside add actions and Discontinued; Blank, NotSignificant and
        /// Redundant return false.
        /// </summary>
        public static bool ExcludesRpmsCode(this CcdaActions code)
        {
            return (code == CcdaActions.Added || code == CcdaActions.AddedOutpatientMed || code == CcdaActions.AddedOutsideMed || code == CcdaActions.Discontinued);
        }

        /// <summary>
        /// Plain Added is not an order action here; only the two medication adds, Changed,
        /// Discontinued and Renew count. ESigInfo uses this test to mark medication entries
        /// UPDATED.
        /// </summary>
        public static bool IsOrderAction(this RpmsActions code)
        {
            return (code == RpmsActions.AddOutpatient || code == RpmsActions.AddOutside || code == RpmsActions.Changed ||
                        code == RpmsActions.Discontinued || code == RpmsActions.Renew);
        }

        public static bool IsOrderAction(this CcdaActions code)
        {
            return (code == CcdaActions.AddedOutpatientMed || code == CcdaActions.AddedOutsideMed);
        }

        /// <summary>
        /// ReviewedNoAction, Discontinued, AddOutpatient, AddOutside and Renew are not update
        /// codes.
        /// </summary>
        public static bool IsUpdateCode(this RpmsActions code)
        {
            return (code == RpmsActions.Added || code == RpmsActions.EnteredInError || code == RpmsActions.Changed || 
                    code == RpmsActions.InactiveNoLongerAllergic || code == RpmsActions.InactiveTolerableReaction || code == RpmsActions.Reactivate);
        }

        /// <summary>
        /// On the outside side only Added counts; the two medication adds do not.
        /// </summary>
        public static bool IsUpdateCode(this CcdaActions code)
        {
            return (code == CcdaActions.Added);
        }

        /// <summary>
        /// Any value without a case, such as an undefined value cast to the enum, throws
        /// NotImplementedException instead of returning text.
        /// </summary>
        public static string Text(this RpmsActions code)
        {
            switch (code)
            {
                case RpmsActions.Added:
                    return "RPMS: Add";
                case RpmsActions.Changed:
                    return "RPMS: Changed";
                case RpmsActions.Discontinued:
                    return "RPMS: Discontinued";
                case RpmsActions.EnteredInError:
                    return "RPMS: Entered in Error";
                case RpmsActions.InactiveNoLongerAllergic:
                    return "RPMS: Inactivate No Longer Allergic";
                case RpmsActions.InactiveTolerableReaction:
                    return "RPMS: Inactivate Reaction is Tolerable";
                case RpmsActions.Reactivate:
                    return "RPMS: Reactivate";
                case RpmsActions.ReviewedNoAction:
                    return "RPMS: Reviewed, No Action";
                case RpmsActions.AddOutpatient:
                    return "RPMS: Add Outpatient";
                case RpmsActions.AddOutside:
                    return "RPMS: Add Outside";
                case RpmsActions.Renew:
                    return "RPMS: Renew";
                default:
                    throw new NotImplementedException(string.Format("Unrecognized RPMS action code: {0}", code));
            }
        }

        public static string Text(this CcdaActions code)
        {
            switch (code)
            {
                // Blank maps to an empty string rather than throwing, so an outside item with no
                // chosen action shows no text.
                case CcdaActions.Blank:
                    return String.Empty;
                case CcdaActions.Added:
                    return "CCDA: Add";
                case CcdaActions.AddedOutpatientMed:
                    return "CCDA: Add Outpatient";
                case CcdaActions.AddedOutsideMed:
                    return "CCDA: Add Outside";
                case CcdaActions.Discontinued:
                    return "CCDA: Do Not Add, Discontinued";
                case CcdaActions.NotSignificant:
                    return "CCDA: Do Not Add, Not Clinically Significant";
                case CcdaActions.Redundant:
                    return "CCDA: Do Not Add, Redundant";
                default:
                    throw new NotImplementedException(string.Format("Unrecognized CCDA action code: {0}", code));
            }
        }
    }
}
