// Stand-in for the host's electronic signature service (BEHESigService, ProgId
// BEHESigService.ESigService): keeps the queue of items waiting for the user's signature by
// signature type and item id; a review asks the user (StandIn.Dialogs) to sign them, and signed
// items leave the queue, each announced to the session as the host does: the event SIGN.<type>
// with the stub "id^type^1^^^^1" (the item's id up to its first "^"; piece 3 and the last piece
// 1 = signed, where the problem list and the reconciliation part read it).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BEHESigService
{
    public enum TxSignState
    {
        TxsUnsigned,
        esQueued,
        rlsReleasedForSignature,
        NeedSignature,
        Complete,
        Clerked,
        Pass_and_Sign,
        Unable_to_Sign,
        SignInProgress,
        PendingSelection,
        DEASchedule
    }

    [ProgId("BEHESigService.ESigService")]
    public partial class ESigService
    {
        public class Item
        {
            public int Type;
            public string ID;
            public string Text;
            public string GroupName;
            public TxSignState State;
        }

        private readonly Dictionary<string, string> _groups = new Dictionary<string, string>();
        private readonly Dictionary<int, string> _types = new Dictionary<int, string>();

        /// <summary>The items waiting for a signature.</summary>
        public List<Item> Items { get; } = new List<Item>();

        public void RegisterGroup(string groupPrefix)
        {
            _groups[groupPrefix] = groupPrefix;
        }

        public void RegisterType(int type, string groupPrefix)
        {
            _types[type] = groupPrefix;
        }

        public void Add(int type, string id, string text, string groupName, TxSignState state)
        {
            Remove(type, id);
            Items.Add(new Item { Type = type, ID = id, Text = text, GroupName = groupName, State = state });
        }

        public bool Exist(int type, string id)
        {
            return Items.Any(i => i.Type == type && i.ID == id);
        }

        public void Remove(int type, string id)
        {
            Items.RemoveAll(i => i.Type == type && i.ID == id);
        }

        /// <summary>Asks the user to sign every queued item; true when they are signed.</summary>
        public bool Review(bool silent)
        {
            return Sign(Items.ToList());
        }

        /// <summary>Asks the user to sign one queued item; true when it is signed.</summary>
        public bool ReviewItems(int type, string id)
        {
            return Sign(Items.Where(i => i.Type == type && i.ID == id).ToList());
        }

        private bool Sign(List<Item> items)
        {
            if (items.Count == 0)
                return false;
            var text = "Sign these items?\n" + string.Join("\n", items.Select(i => i.GroupName + ": " + i.Text));
            if (StandIn.Dialogs.Show(text, "Electronic Signature", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return false;
            foreach (var item in items)
            {
                Items.Remove(item);
                CIA_CSS.CSS_SessionClass.Current.EventFireLocal("SIGN." + item.Type, item.ID.Split('^')[0] + "^" + item.Type + "^1^^^^1");
            }
            return true;
        }
    }
}
