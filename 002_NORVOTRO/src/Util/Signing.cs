/*
 * Static facade over the e-signature service resolved once from the session. Items are queued,
 * removed or reviewed by their SignatureUID within a numeric group. The group an item is currently
 * queued in is found by probing its SignatureGroups in order, and the first hit wins. Every member
 * except Review and RegisterGroup first calls initialize, which registers the four group prefixes
 * and their type codes once.
 */
using System;
using NORVOTRO.Model;

using CDACommon.VueCentric;
using BEHESigService;

namespace NORVOTRO.Util
{
    public static class Signing
    {
        public static void Enqueue(ISignable item, int groupCode)
        {
            // Items that report they cannot be signed are ignored without any signal to the
            // caller.
            if (!item.CanSign()) return;

            initialize();

            // An item already queued in any of its groups is not added again, even when groupCode
            // names a different group.
            if (findGroupForQueuedItem(item) == NOT_FOUND)
                ESig.Add(groupCode, item.SignatureUID, item.SignatureText, item.SignatureGroupName, TxSignState.esQueued);
        }

        public static void Remove(params ISignable[] items)
        {
            foreach (var item in items)
                Remove(item);
        }

        public static void Remove(ISignable item)
        {
            initialize();

            var sigGroup = findGroupForQueuedItem(item);
            if (sigGroup == NOT_FOUND)
                return;

            // Removes the item only from the first of its groups where it was found.
            Remove(item.SignatureUID, sigGroup);
        }

        public static void Remove(string signatureUID, int groupCode)
        {
            initialize();
            ESig.Remove(groupCode, signatureUID);
        }

        public static bool Sign(ISignable item)
        {
            initialize();

            var sigGroup = findGroupForQueuedItem(item);
            if (sigGroup == NOT_FOUND)
                return false;

            // A false review also drops the item from the queue, so a later Sign call on it
            // returns false without reviewing again.
            bool reviewResult = ESig.ReviewItems(sigGroup, item.SignatureUID);

            if (!reviewResult)
            {
                ESig.Remove(sigGroup, item.SignatureUID);
            }

            return reviewResult;
        }

        private static int findGroupForQueuedItem(ISignable item)
        {
            foreach (var groupId in item.SignatureGroups)
            {
                if (ESig.Exist(groupId, item.SignatureUID))
                {
                    return groupId;
                }
            }

            return NOT_FOUND;
        }

        public static bool Review()
        {
            // Unlike the other operations, this does not call initialize.
            return ESig.Review(false);
        }

        private static void initialize()
        {
            if (initialized) return;

            // If the service was not resolved, this throws before initialized is set, so every
            // later call throws again.
            if (ESig == null)
            {
                throw new InvalidOperationException("Error: BEHESigService.dll may be missing");
            }

            RegisterGroup("ProblemList ", Const.SigGroups.ProblemList);
            RegisterGroup("POV ",         Const.SigGroups.POV           );
            RegisterGroup("CVG ",         Const.SigGroups.CVG           );
            RegisterGroup("PROBLEM ",     Const.SigGroups.PRB           );

            initialized = true;
        }

        /// <summary>
        /// Registers the prefix, then maps each type code to it; initialize calls this for each
        /// built-in group.
        /// </summary>
        public static void RegisterGroup(string groupPrefix, params int[] codes)
        {
            ESig.RegisterGroup(groupPrefix);
            foreach (var code in codes)
                ESig.RegisterType(code, groupPrefix);
        }

        /// <summary>
        /// Resolved once, when the class is first used; the explicit cast throws if the service
        /// object is of another type.
        /// </summary>
        private static readonly ESigService ESig = (ESigService)Context.Session.FindServiceByProgID("BEHESigService.ESigService");

        private static bool initialized;
        /// <summary>
        /// Sentinel compared against group codes, so -1 cannot serve as a real group.
        /// </summary>
        private const  int  NOT_FOUND = -1;
    }
}
