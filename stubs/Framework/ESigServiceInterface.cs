// Stand-in for the rest of the host's electronic signature service (BEHESigService): its interface
// IESigService as the reconciliation part calls it, with the counts, the review flags and the
// edits of queued items (group, id, state, text) on the same queue.
using System.Linq;

namespace BEHESigService
{
    public interface IESigService
    {
        bool CanSign { get; }
        int Count { get; }
        bool RequireReview { get; }
        void Add(int type, string id, string text, string groupName, TxSignState state);
        void Clear();
        int CountOfType(int type);
        bool Exist(int type, string id);
        bool ExistForOrder(string id);
        int RegisterGroup(string groupPrefix);
        void RegisterType(int type, string groupPrefix);
        void Remove(int type, string id);
        void RenameGroup(string oldGroup, string newGroup);
        void ReplaceGroup(int type, string id, string newGroup);
        void ReplaceID(int type, string oldId, string newId);
        void ReplaceSignState(int type, string id, TxSignState state);
        void ReplaceText(int type, string id, string text);
        bool Review(bool silent);
        bool ReviewItems(int type, string ids);
    }

    public partial class ESigService : IESigService
    {
        /// <summary>The user may sign (the host asks its user record; here always).</summary>
        public bool CanSign => true;

        public int Count => Items.Count;

        /// <summary>True while items wait for a signature.</summary>
        public bool RequireReview => Items.Count > 0;

        public void Clear() => Items.Clear();

        public int CountOfType(int type) => Items.Count(i => i.Type == type);

        public bool ExistForOrder(string id) => Items.Any(i => i.ID == id);

        /// <summary>The group's number: its place among the registered groups.</summary>
        int IESigService.RegisterGroup(string groupPrefix)
        {
            RegisterGroup(groupPrefix);
            return _groups.Keys.ToList().IndexOf(groupPrefix) + 1;
        }

        public void RenameGroup(string oldGroup, string newGroup)
        {
            foreach (var item in Items.Where(i => i.GroupName == oldGroup))
                item.GroupName = newGroup;
        }

        public void ReplaceGroup(int type, string id, string newGroup) => Edit(type, id, i => i.GroupName = newGroup);

        public void ReplaceID(int type, string oldId, string newId) => Edit(type, oldId, i => i.ID = newId);

        public void ReplaceSignState(int type, string id, TxSignState state) => Edit(type, id, i => i.State = state);

        public void ReplaceText(int type, string id, string text) => Edit(type, id, i => i.Text = text);

        private void Edit(int type, string id, System.Action<Item> edit)
        {
            foreach (var item in Items.Where(i => i.Type == type && i.ID == id))
                edit(item);
        }
    }
}
