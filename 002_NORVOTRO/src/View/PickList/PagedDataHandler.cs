/*
 * Reads a server lookup (managers, locations, clinics, providers, provider classes) a page at a
 * time for GetInputView. The lookup's handler answers a NeedDataEventArgs (the value to start
 * from, the direction and the most rows) with StringIds; the cache keeps each page by the value it
 * starts from, and the list view fills the dialog's Items from the top, page after page, or jumps
 * to the page that starts at a searched value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NORVOTRO.Model;

namespace NORVOTRO.View.PickList
{
    public static class PagedDataHandler
    {
        /// <summary>The lookups send the direction as its number.</summary>
        public enum Direction
        {
            Backward = -1,
            Forward = 1
        }

        public class NeedDataEventArgs : EventArgs
        {
            public NeedDataEventArgs(string startFrom, Direction direction, int maxRows)
            {
                StartFrom = startFrom;
                Direction = direction;
                MaxRows = maxRows;
            }

            public string StartFrom { get; }
            public Direction Direction { get; }

            /// <summary>-1 asks for every row.</summary>
            public int MaxRows { get; }
        }

        public delegate List<StringId> NeedDataHandler(object sender, NeedDataEventArgs eventArgs);

        public class StringIdDataRetriever
        {
            private readonly NeedDataHandler _needData;

            public StringIdDataRetriever(NeedDataHandler needData, bool tryWholeList)
            {
                _needData = needData;
                WholeList = tryWholeList;
            }

            /// <summary>True when each read asks for every row at once.</summary>
            public bool WholeList { get; }

            public List<StringId> GetRows(string startFrom, int maxRows)
            {
                return _needData(this, new NeedDataEventArgs(startFrom, Direction.Forward, WholeList ? -1 : maxRows)) ?? new List<StringId>();
            }
        }

        public class Cache
        {
            private readonly StringIdDataRetriever _retriever;
            private readonly int _itemsPerPage;
            private readonly Dictionary<string, List<StringId>> _pages = new Dictionary<string, List<StringId>>();

            public Cache(StringIdDataRetriever retriever, int itemsPerPage)
            {
                _retriever = retriever;
                _itemsPerPage = itemsPerPage;
            }

            public bool WholeList => _retriever.WholeList;

            public List<StringId> GetPage(string startFrom)
            {
                if (!_pages.TryGetValue(startFrom, out var page))
                    _pages[startFrom] = page = _retriever.GetRows(startFrom, _itemsPerPage);
                return page;
            }
        }

        public class PagedDataHandlerListView
        {
            private readonly Cache _cache;
            private readonly int _itemsPerPage;
            private bool _fromTop;
            private bool _atEnd;

            public PagedDataHandlerListView(Cache cache, int itemsPerPage)
            {
                _cache = cache;
                _itemsPerPage = itemsPerPage;
            }

            public ObservableCollection<StringId> Items { get; set; }

            /// <summary>True when Items holds the lookup's whole list, from its first row to its last.</summary>
            public bool EntireListCached => _fromTop && _atEnd;

            public void InitializeItems()
            {
                Items.Clear();
                _fromTop = true;
                AddPage("");
            }

            public void LoadNextPage()
            {
                var last = Items.LastOrDefault(i => i.Str != "");
                if (!_atEnd && last != null)
                    AddPage(last.Str);
            }

            /// <summary>
            /// The first row that starts with the value (upper case), from the rows read or else
            /// from the page that starts at the value, which then replaces Items; null when none.
            /// </summary>
            public StringId SearchForItem(string value)
            {
                var found = Items.FirstOrDefault(i => i.Str.ToUpper().StartsWith(value));
                if (found != null || EntireListCached)
                    return found;
                Items.Clear();
                _fromTop = false;
                AddPage(value);
                return Items.FirstOrDefault(i => i.Str.ToUpper().StartsWith(value));
            }

            /// <summary>
            /// Each page of a lookup may lead with a blank row and with the row it starts from:
            /// rows already listed are not added again. A page shorter than asked is the last.
            /// </summary>
            private void AddPage(string startFrom)
            {
                var page = _cache.GetPage(startFrom);
                foreach (var item in page.Where(p => !Items.Any(i => i.IEN == p.IEN && i.Str == p.Str)))
                    Items.Add(item);
                _atEnd = _cache.WholeList || page.Count(p => p.Str != "") < _itemsPerPage;
            }
        }
    }
}
