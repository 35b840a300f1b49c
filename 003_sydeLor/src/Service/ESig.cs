/*
 * Passes calls for electronic-signature items through to one shared IESigService, which is fetched
 * through a getter that runs _ensureService first. ESigInfo and ESigType overloads unpack into the
 * integer-type and string-ID forms. SigningTracker is a lazily created singleton that maps each
 * ESigType to the ESigInfo records registered by ID. On creation it subscribes to session SIGN
 * events for every non-negative ESigType. When a SIGN event arrives for an open encounter, it sets
 * IsSigned on the matching registered record.
 */
using sydeLor.Model;
using BEHESigService;
using CIA_CSS;
using CDACommon.Debug;
using MSC.VC.Common.Service.Logging;
using CDACommon.VueCentric;
using System;
using System.Collections.Generic;
using System.Linq;

namespace sydeLor.Service {
    /// <summary>
    /// Provide communication with E-Signature Service
    /// </summary>
    public static partial class ESig {
        #region Private

        /// <summary>
        /// Read only through Svc, so every access runs _ensureService first.
        /// </summary>
        private static IESigService _svc;

        #endregion

        #region Properties/Methods

        /// <summary>
        /// Returns if any CIR Type can be Signed
        /// </summary>
        public static bool CanSign => Svc.CanSign;
        /// <summary>
        /// Count of available Items, regardless of Type
        /// </summary>
        public static int Count => Svc.Count;

        /// <summary>
        /// Does the user need to Sign/Review?
        /// </summary>
        public static bool RequireReview => Svc.RequireReview;

        /// <summary>
        /// Return IESigService, load if needed
        /// </summary>
        private static IESigService Svc {
            get {
                _ensureService();
                return _svc;
            }
        }

        /// <summary>
        /// Add Item to list of Items for Review/Sign
        /// </summary>
        public static void Add(int ItemType, string ID, string ItemText, string GroupName, TxSignState SignState) {
            Svc.Add(ItemType, ID, ItemText, GroupName, SignState);
        }

        public static void Add(ESigType ItemType, string ID, string ItemText, string GroupName, TxSignState SignState) {
            Add((int) ItemType, ID, ItemText, GroupName, SignState);
        }

        public static void Add(ESigInfo esigInfo) {
            // ESIG_ID is cast to the integer item type used by the service.
            Add((int) esigInfo.ESIG_ID, esigInfo.ID_String, esigInfo.ItemText, esigInfo.GroupName, esigInfo.SignState);
        }

        /// <summary>
        /// Remove all Items from the ESig service.
        /// </summary>
        public static void Clear() {
            Svc.Clear();
        }

        /// <summary>
        /// Count of Items for a given ItemType
        /// </summary>
        public static int CountOfType(int ItemType) {
            return Svc.CountOfType(ItemType);
        }

        /// <summary>
        /// Does Item with ID Exist in the Service
        /// </summary>
        public static bool Exists(int ItemType, string ID) {
            // The service method is named Exist, not Exists.
            return Svc.Exist(ItemType, ID);
        }

        public static bool Exists(ESigInfo esigInfo) {
            return Exists((int) esigInfo.ESIG_ID, esigInfo.ID_String);
        }

        /// <summary>
        /// Does an Item Exist for any ItemType with PK == ID
        /// </summary>
        public static bool ExistsForOrder(string ID) {
            return Svc.ExistForOrder(ID);
        }

        /// <summary>
        /// Register a Group with a given prefix, return GroupId
        /// </summary>
        public static int RegisterGroup(string GroupPrefix) {
            return Svc.RegisterGroup(GroupPrefix);
        }

        /// <summary>
        /// Register type <see cref="ESigType"/> with an associated Group Prefix
        /// </summary>
        public static void RegisterType(int ItemType, string GroupPrefix) {
            Svc.RegisterType(ItemType, GroupPrefix);
        }

        public static void RegisterType(ESigType ItemType, string GroupPrefix) {
            RegisterType((int) ItemType, GroupPrefix);
        }

        /// <summary>
        /// Remove item from list
        /// </summary>
        public static void Remove(int ItemType, string ID) {
            Svc.Remove(ItemType, ID);
        }

        public static void Remove(ESigType ItemType, string ID) {
            Remove((int) ItemType, ID);
        }

        public static void Remove(ESigInfo esigInfo) {
            Remove((int) esigInfo.ESIG_ID, esigInfo.ID_String);
        }

        /// <summary>
        /// Update Group name so that it appears in esig display
        /// </summary>
        public static void RenameGroup(string OldGroup, string NewGroup) {
            Svc.RenameGroup(OldGroup, NewGroup);
        }

        /// <summary>
        /// Update an Item's group, all Items with current group
        /// will be changed to this new group
        /// </summary>
        public static void ReplaceGroup(int ItemType, string ItemID, string NewGroup) {
            Svc.ReplaceGroup(ItemType, ItemID, NewGroup);
        }

        /// <summary>
        /// Replace the current key for an Item, also for any Order/Links
        /// where the item was the PK
        /// </summary>
        public static void ReplaceID(int ItemType, string OldID, string NewID) {
            Svc.ReplaceID(ItemType, OldID, NewID);
        }

        /// <summary>
        /// Replace an item's current state
        /// </summary>
        public static void ReplaceSignState(int ItemType, string ID, TxSignState NewState) {
            Svc.ReplaceSignState(ItemType, ID, NewState);
        }

        /// <summary>
        /// Update an Item's text shown in ESig Review and Signing screens
        /// </summary>
        public static void ReplaceText(int ItemType, string ID, string NewText) {
            Svc.ReplaceText(ItemType, ID, NewText);
        }

        /// <summary>
        /// Review the pending Items
        /// </summary>
        public static bool Review(bool Silent) {
            return Svc.Review(Silent);
        }

        /// <summary>
        /// Review the given Items of a type
        /// </summary>
        public static bool ReviewItems(int ItemType, string ItemIDs) {
            return Svc.ReviewItems(ItemType, ItemIDs);
        }

        /// <summary>
        /// Reset the service to a provided service. Only for Unit Testing! When the service is reset,
        /// it is assumed the caller has ensured sufficient state
        /// has been set to be usable.
        /// </summary>
        public static void SetService(IESigService svc) {
            // Later calls still go through Svc, so _ensureService still runs before this instance
            // is used.
            _svc = svc;
        }

        #endregion

        /// <summary>
        /// The outer key is the signature type and the inner key is the item ID taken from the
        /// first ^-piece of a SIGN event.
        /// </summary>
        public class SigningTracker : Dictionary<ESigType, Dictionary<string, ESigInfo>>,
            ICSS_SessionEvents {
            /// <summary>
            /// Created on the first use of Instance. That first use also registers the event
            /// subscriptions.
            /// </summary>
            private static SigningTracker _instance;

            private readonly List<AcceptErrorModel> _acceptErrors = new List<AcceptErrorModel>();

            /// <summary>
            /// Subscribes to E-Sig events for all known CIR ESig types (non-negative).
            /// It can be called in the constructor because a Singleton is used.
            /// </summary>
            private SigningTracker() {
                // Each enum value is unboxed to int, which gives the number used in the event
                // name.
                foreach (var type in Enum.GetValues(typeof(ESigType)).Cast<int>()) {
                    if (type < 0) {
                        // Negative values should not be subscribed or otherwise used
                        continue;
                    }

                    // For example, type 4 subscribes to "SIGN.4".
                    Context.Session.EventSubscribe(string.Format("SIGN.{0}", type), this);
                }
            }
            /// <summary>
            /// Creates the singleton if needed. Reset clears this list along with the tracked
            /// items.
            /// </summary>
            public static List<AcceptErrorModel> AcceptErrors => Instance._acceptErrors;
            private static SigningTracker Instance {
                get {
                    return _instance ?? (_instance = new SigningTracker());
                }
            }

            public static SigningTracker Get() => Instance;

            /// <summary>
            /// True when any item of this type is registered, whether it is signed or not.
            /// </summary>
            public bool AnyPending(ESigType t) {
                Dictionary<string, ESigInfo> pending;
                if (!TryGetValue(t, out pending)) {
                    return false;
                }

                return pending.Count != 0;
            }
            public bool AnySigned(ESigType t) {
                Dictionary<string, ESigInfo> signable;
                if (!TryGetValue(t, out signable)) {
                    return false;
                }

                // Only an IsSigned value of exactly true counts.
                return signable.Any(x => x.Value.IsSigned == true);
            }

            /// <summary>
            /// Event callback from ESig Service.
            /// </summary>
            /// <param name="EventType">SIGN.#</param>
            /// <param name="EventStub">648;4882876,21;132;1^4;;2647;4.1^0</param>
            public void EventCallback(string EventType, string EventStub) {
                // Each callback is timed and tagged with its event name and stub.
                using (PerformanceTrack.Track().Comment(EventType + " : " + EventStub)) {
                    // If the patient is not prepared in session, no need to process.
                    if (!Context.Encounter.Prepared) {
                        return;
                    }
                    
                    // Removes the five-character "SIGN." prefix, so "SIGN.4" gives "4".
                    // Enum.TryParse also accepts a numeric string that matches no named ESigType.
                    var type = EventType.Substring(5);
                    ESigType msg;

                    if (!Enum.TryParse(type, out msg)) {
                        // No action for signable type
                        return;
                    }

                    // ForType adds an empty map for a type it has not seen yet, so even an
                    // unregistered event leaves an entry behind.
                    var pend = ForType(msg);
                    // The signed flag sits in a different piece depending on the stub layout. A
                    // ten-piece stub reads piece 9, a nine-piece stub reads piece 8, a seven-piece
                    // stub reads piece 6 and a four-piece stub reads piece 3. Any
                    // other length, such as the three-piece stub in the summary above, leaves
                    // isSigned false.
                    var pieces = EventStub.Split('^');
                    var id = pieces[0];
                    var isSigned = false;

                    //584^4;2647;2,15;77;1^CPRS SIGNATURE EXPIRED AT TIME OF ORDER PLACEMENT: 617722;GMRA^2647^1^3200925.115637^^4^^1 (Allergy)
                    //125^4;;9;40;1^4;;2647;2008005.NNN1.1^1 (TIU)             
                    //648;4882876,21;132;1^4;;2647;4.2^1^NSAIDS; ASA; IBUPROFEN; NAPROXEN; SULINDAC^3200916.125211^3.4.3^8^9^1 (Prosthetics)
                    if (pieces.Length == 10) {
                        isSigned = (pieces[9] == "1");
                    } else if (pieces.Length == 9) {
                        isSigned = (pieces[8] == "1");
                    } else if (pieces.Length == 4) {
                        isSigned = (pieces[3] == "1");
                    } else if (pieces.Length == 7) {
                        
                        isSigned = (pieces[6] == "1");
                    }

                    ESigInfo info;
                    // Only IDs already added through ForType are updated. An event can also turn a
                    // signed item back to unsigned.
                    if (pend.TryGetValue(id, out info)) {
                        info.IsSigned = isSigned;
                    }
                    else {
                        LogService.Debug("Received SIGN event for CIR-signable type which was not registered with CIR SigningTracker: " + EventType + " - " + EventStub);
                    }
                }
            }

            /// <summary>
            /// Gets the map for a type, creating and storing an empty one if needed, so callers add
            /// items straight into the tracker.
            /// </summary>
            public Dictionary<string, ESigInfo> ForType(ESigType esigType) {
                Dictionary<string, ESigInfo> sig;

                if (TryGetValue(esigType, out sig)) {
                    return sig;
                }

                var newSig = new Dictionary<string, ESigInfo>();
                Add(esigType, newSig);
                return newSig;
            }

            /// <summary>
            /// Clears tracked items and accept errors. The event subscriptions made by the
            /// constructor stay in place.
            /// </summary>
            public void Reset() {
                Clear();
                _acceptErrors.Clear();
            }

            /// <summary>
            /// Left empty. Only EventCallback is used from ICSS_SessionEvents.
            /// </summary>
            public void RPCCallback(int Handle, string Data) {
            }

            public void RPCCallbackError(int Handle, int ErrorCode, string ErrorText) {
            }
        }
    }

}
