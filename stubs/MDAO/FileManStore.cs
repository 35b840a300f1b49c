// Stand-in for the FileMan data-access library (IHSCMDAOLib): a small in-memory store of FileMan
// files, records and fields, seeded from a data file, that does the reads, adds, edits and deletes
// for real. Setting: HOST_FILEMAN_DATA names the data file (default: fileman.txt beside the
// program); the store is read again when the setting or the file changes, and keeps its changes
// in memory only.
//
// Data file: '#' starts a comment line.
//   FILE name                       starts a file
//   FIELD number|name|type[|more]   a field: F text, N number, D FileMan date, S set of codes (more:
//                                   code:text;code:text;...), P pointer (more: the file pointed to),
//                                   M multiple, W word processing (a multiple whose .01 holds the
//                                   lines); a field of a multiple is numbered multiple!number
//   XREF name|field                 a cross-reference on a top-level field (records in value order)
//   RECORD ien                      starts a record, followed by its values: number=value, and for
//                                   a field of a multiple number[entries]=value, the entry numbers
//                                   from the top level down (1101!1101!.01[2,1]=value)
// Pointers and sets hold their internal values.
//
// Addressing, as the callers use it: set_Field(name, number) names a field ("IEN" is the record
// number); "name-P" reads the internal value of a pointer, plain "name" the .01 of the record it
// points to (other fields read their internal value either way). An entry of a multiple is named
// by its IENS, the record and entry numbers from the top level down ("5,2", "5,2,1"); get_IENS
// lists them joined by "^". In an IENS given to set_Value, "+n" names an entry to be added, the
// same one wherever "+n" is used until Update; "+1" is the record of AddNew. A value "" changes
// nothing, "@" deletes the value (the entry, for the .01 of a multiple). Changes are kept until
// Update; LastError is "" after a call that went well.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace IHSCMDAOLib
{
    public interface IServer
    {
        string LastError { get; }
        bool Connect();
        object CreateFileObject();
    }

    public class Server : IServer
    {
        public string LastError { get; private set; } = "";

        public bool Connect()
        {
            LastError = Store.Load();
            return LastError == "";
        }

        public object CreateFileObject()
        {
            return new MFile();
        }
    }

    public class ServerClass : Server
    {
    }

    public interface IMFile
    {
        string File { get; set; }
        string IEN { get; set; }
        int Max { get; set; }
        bool FieldAttributes { get; set; }
        string LastError { get; }
        int RecordCount { get; }
        void set_Field(string name, string number);
        string get_Value(string name, string iens = null);
        void set_Value(string name, string iens, string value);
        int get_ValueCount(string name);
        string get_IENS(string name);
        int CreateFieldSet(string name);
        string get_FieldSetVal(int index);
        string get_FieldSetIENs(int index);
        bool OpenFile();
        void CloseFile();
        void MoveFirst();
        void AddNew();
        void Edit();
        void Update();
        void Delete();
        void DeleteNode(string name, string iens);
    }

    /// <summary>One file opened on the store: its records found by IEN, cross-reference or all, read and changed.</summary>
    public class MFile : IMFile
    {
        private class Change
        {
            public string Path;
            public string Iens;
            public string Value;
        }

        private readonly Dictionary<string, string> _fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Change> _changes = new List<Change>();
        private List<int> _found = new List<int>();
        private List<KeyValuePair<string, string>> _fieldSet = new List<KeyValuePair<string, string>>();
        private int _loaded;
        private int _position;
        private bool _adding;
        private bool _deleting;

        public string File { get; set; }
        public string IEN { get; set; }
        public int Max { get; set; }
        public bool FieldAttributes { get; set; }
        public string LastError { get; private set; } = "";
        public int RecordCount => _loaded;
        public string XRef { get; set; }
        public string Start { get; set; }
        public string Finish { get; set; }

        public void set_Field(string name, string number)
        {
            _fields[name] = number;
        }

        public bool OpenFile()
        {
            lock (Store.Lock)
            {
                LastError = "";
                var file = Data();
                if (file == null)
                {
                    LastError = "File " + File + " is not defined";
                    return false;
                }
                IEnumerable<int> found = file.Records.Keys;
                if (!string.IsNullOrEmpty(IEN))
                    found = found.Where(ien => ien.ToString(CultureInfo.InvariantCulture) == IEN.Trim());
                else if (!string.IsNullOrEmpty(XRef))
                {
                    if (!file.XRefs.TryGetValue(XRef, out var field))
                    {
                        LastError = "Cross-reference " + XRef + " is not defined for file " + File;
                        return false;
                    }
                    found = file.Records.Where(r => Between(Store.Value(r.Value, field), Start, Finish))
                        .OrderBy(r => Store.Value(r.Value, field), Comparer<string>.Create(Compare)).Select(r => r.Key);
                }
                _found = found.ToList();
                _loaded = Max > 0 ? Math.Min(Max, _found.Count) : _found.Count;
                _position = 0;
                _changes.Clear();
                _adding = _deleting = false;
                return true;
            }
        }

        /// <summary>Loads the next Max records found; false when all are loaded.</summary>
        public bool GetMore()
        {
            if (_loaded >= _found.Count)
                return false;
            _loaded = Max > 0 ? Math.Min(_loaded + Max, _found.Count) : _found.Count;
            return true;
        }

        public void CloseFile()
        {
            _found = new List<int>();
            _loaded = _position = 0;
        }

        public void MoveFirst() => _position = 0;
        public void MoveNext() => _position = Math.Min(_position + 1, _loaded);
        public void MoveLast() => _position = _loaded - 1;
        public void MovePrevious() => _position = Math.Max(_position - 1, -1);

        private int? Current => _position >= 0 && _position < _loaded ? _found[_position] : (int?)null;

        public string get_Value(string name, string iens = null)
        {
            lock (Store.Lock)
            {
                var pointer = name.EndsWith("-P", StringComparison.OrdinalIgnoreCase);
                if (!_fields.TryGetValue(pointer ? name.Substring(0, name.Length - 2) : name, out var path))
                    return "";
                var ids = string.IsNullOrEmpty(iens) ? (Current == null ? new string[0] : new[] { Current.ToString() }) : iens.Split(',');
                if (path == "IEN")
                    return ids.Length > 0 ? ids[0] : "";
                var parts = path.Split('!');
                var entry = ids.Length == parts.Length ? Resolve(ids, parts, null) : null;
                if (entry == null)
                    return "";
                var value = Store.Value(entry, parts.Last());
                var def = Def(path);
                return !pointer && def?.Type == 'P' ? Store.External(def, value) : value;
            }
        }

        public int get_ValueCount(string name) => Entries(name).Count;

        public string get_IENS(string name) => string.Join("^", Entries(name).Select(e => e.Key));

        /// <summary>Gathers the values of a field of a multiple (or the lines of a word-processing field) for get_FieldSetVal and get_FieldSetIENs (1-based).</summary>
        public int CreateFieldSet(string name)
        {
            _fieldSet = Entries(name);
            return _fieldSet.Count;
        }

        public string get_FieldSetVal(int index) => index >= 1 && index <= _fieldSet.Count ? _fieldSet[index - 1].Value : "";

        public string get_FieldSetIENs(int index) => index >= 1 && index <= _fieldSet.Count ? _fieldSet[index - 1].Key : "";

        /// <summary>The code set of a set-of-codes field ("code:text;code:text;..."), else "".</summary>
        public string get_FieldDef(string name)
        {
            lock (Store.Lock)
            {
                var def = _fields.TryGetValue(name, out var path) ? Def(path) : null;
                return def?.Type == 'S' ? def.More : "";
            }
        }

        public void set_Value(string name, string iens, string value)
        {
            if (_fields.TryGetValue(name, out var path))
                _changes.Add(new Change { Path = path, Iens = iens, Value = value ?? "" });
            else
                LastError = "Field " + name + " is not defined";
        }

        public void DeleteNode(string name, string iens)
        {
            if (_fields.TryGetValue(name, out var path))
                _changes.Add(new Change { Path = path, Iens = iens, Value = null });
        }

        public void AddNew() => _adding = true;
        public void Edit() => _adding = false;
        public void Delete() => _deleting = true;

        /// <summary>Writes the changes kept since OpenFile, AddNew, Edit or Delete to the store.</summary>
        public void Update()
        {
            lock (Store.Lock)
            {
                LastError = "";
                var file = Data();
                if (file == null)
                {
                    LastError = "File " + File + " is not defined";
                    return;
                }
                var added = new Dictionary<string, Store.Entry>();
                if (_adding)
                {
                    added["+1"] = new Store.Entry();
                    file.Records[file.Records.Count == 0 ? 1 : file.Records.Keys.Max() + 1] = added["+1"];
                }
                foreach (var change in _changes)
                {
                    var parts = change.Path.Split('!');
                    var ids = (string.IsNullOrEmpty(change.Iens) ? (_adding ? "+1" : Current?.ToString() ?? "") : change.Iens).Split(',');
                    if (change.Value == "")
                        continue;
                    if (change.Value != null && ids.Length == 1 && parts.Length == 2 && Def(parts[0])?.Type == 'W')
                    {
                        var record = Resolve(ids, parts, added);
                        var lines = record?.Multiple(parts[0]);
                        lines?.Clear();
                        foreach (var line in change.Value.Split((char)30))
                            lines?.Add(lines.Count + 1, new Store.Entry { Values = { [parts[1]] = line } });
                        continue;
                    }
                    if (ids.Length != parts.Length)
                    {
                        LastError = "IENS " + change.Iens + " does not fit field " + change.Path;
                        continue;
                    }
                    var parent = ids.Length == 1 ? null : Resolve(ids.Take(ids.Length - 1).ToArray(), parts, added);
                    if (change.Value == null || (change.Value == "@" && parts.Length > 1 && parts.Last() == ".01"))
                    {
                        if (parent != null && int.TryParse(ids.Last(), out var node))
                            parent.Multiple(parts[parts.Length - 2]).Remove(node);
                        continue;
                    }
                    var entry = Resolve(ids, parts, added);
                    if (entry == null)
                    {
                        LastError = "No entry " + change.Iens + " for field " + change.Path;
                        continue;
                    }
                    if (change.Value == "@")
                    {
                        entry.Values.Remove(parts.Last());
                        continue;
                    }
                    var value = Internal(Def(change.Path), change.Value);
                    if (value == null)
                        LastError = "The value '" + change.Value + "' is not valid for field " + change.Path;
                    else
                        entry.Values[parts.Last()] = value;
                }
                if (_deleting && Current != null)
                    file.Records.Remove(Current.Value);
                _changes.Clear();
                _adding = _deleting = false;
            }
        }

        private Store.FileData Data() => File != null && Store.Files.TryGetValue(File, out var file) ? file : null;

        private Store.FieldDef Def(string path) => Data() != null && Data().Fields.TryGetValue(path, out var def) ? def : null;

        /// <summary>The entry an IENS names; with added, "+n" names an entry made on first use.</summary>
        private Store.Entry Resolve(string[] ids, string[] parts, Dictionary<string, Store.Entry> added)
        {
            Store.Entry entry = null;
            for (var i = 0; i < ids.Length; i++)
            {
                var level = i == 0 ? Data().Records : entry.Multiple(parts[i - 1]);
                var id = ids[i].Trim();
                if (id.StartsWith("+") && added != null)
                {
                    if (!added.TryGetValue(id, out entry))
                    {
                        added[id] = entry = new Store.Entry();
                        level[level.Count == 0 ? 1 : level.Keys.Max() + 1] = entry;
                    }
                }
                else if (!int.TryParse(id, out var ien) || !level.TryGetValue(ien, out entry))
                    return null;
            }
            return entry;
        }

        /// <summary>The IENS and values of a field in the current record: one for a top-level field, each entry for a field of a multiple.</summary>
        private List<KeyValuePair<string, string>> Entries(string name)
        {
            lock (Store.Lock)
            {
                var pointer = name.EndsWith("-P", StringComparison.OrdinalIgnoreCase);
                var result = new List<KeyValuePair<string, string>>();
                if (Current == null || !_fields.TryGetValue(pointer ? name.Substring(0, name.Length - 2) : name, out var path) || path == "IEN"
                    || !Data().Records.TryGetValue(Current.Value, out var record))
                    return result;
                var parts = path.Split('!');
                var level = new List<KeyValuePair<string, Store.Entry>> { new KeyValuePair<string, Store.Entry>(Current.ToString(), record) };
                for (var i = 0; i < parts.Length - 1; i++)
                    level = level.SelectMany(e => e.Value.Multiple(parts[i]).Select(s => new KeyValuePair<string, Store.Entry>(e.Key + "," + s.Key, s.Value))).ToList();
                var def = Def(path);
                foreach (var e in level)
                {
                    var value = Store.Value(e.Value, parts.Last());
                    if (parts.Length > 1 || value != "")
                        result.Add(new KeyValuePair<string, string>(e.Key, !pointer && def?.Type == 'P' ? Store.External(def, value) : value));
                }
                return result;
            }
        }

        /// <summary>The value to store: a pointer given by name becomes the number of the record it names (null when none does).</summary>
        private static string Internal(Store.FieldDef def, string value)
        {
            if (def?.Type != 'P' || !Store.Files.TryGetValue(def.More, out var target) || (int.TryParse(value, out var ien) && target.Records.ContainsKey(ien)))
                return value;
            var match = target.Records.FirstOrDefault(r => string.Equals(Store.Value(r.Value, ".01"), value, StringComparison.OrdinalIgnoreCase));
            return match.Value == null ? null : match.Key.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>FileMan's order: numbers by value, before text.</summary>
        private static int Compare(string a, string b)
        {
            var isA = decimal.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out var x);
            var isB = decimal.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out var y);
            return isA && isB ? x.CompareTo(y) : isA != isB ? (isA ? -1 : 1) : string.CompareOrdinal(a, b);
        }

        private static bool Between(string value, string start, string finish)
        {
            return value != "" && (string.IsNullOrEmpty(start) || Compare(value, start) >= 0) && (string.IsNullOrEmpty(finish) || Compare(value, finish) <= 0);
        }
    }

    /// <summary>The files of the data file, read once per data file.</summary>
    internal static class Store
    {
        public class FieldDef
        {
            public string Name;
            public char Type;
            public string More;
        }

        public class Entry
        {
            public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();
            private readonly Dictionary<string, SortedDictionary<int, Entry>> _multiples = new Dictionary<string, SortedDictionary<int, Entry>>();

            public SortedDictionary<int, Entry> Multiple(string field)
            {
                if (!_multiples.TryGetValue(field, out var entries))
                    _multiples[field] = entries = new SortedDictionary<int, Entry>();
                return entries;
            }
        }

        public class FileData
        {
            public readonly Dictionary<string, FieldDef> Fields = new Dictionary<string, FieldDef>();
            public readonly Dictionary<string, string> XRefs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public readonly SortedDictionary<int, Entry> Records = new SortedDictionary<int, Entry>();
        }

        public static readonly object Lock = new object();
        public static Dictionary<string, FileData> Files = new Dictionary<string, FileData>(StringComparer.OrdinalIgnoreCase);
        private static string _path;
        private static DateTime _time;

        public static string Value(Entry entry, string field) => entry.Values.TryGetValue(field, out var value) ? value : "";

        /// <summary>The .01 of the record a pointer value points to (the value itself when there is none).</summary>
        public static string External(FieldDef def, string value)
        {
            return Files.TryGetValue(def.More, out var target) && int.TryParse(value, out var ien) && target.Records.TryGetValue(ien, out var record)
                ? Value(record, ".01") : value;
        }

        /// <summary>Reads the data file when the setting or the file changed; the error, or "".</summary>
        public static string Load()
        {
            var setting = Environment.GetEnvironmentVariable("HOST_FILEMAN_DATA");
            var path = string.IsNullOrEmpty(setting) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fileman.txt") : setting;
            lock (Lock)
            {
                if (!File.Exists(path))
                    return "FileMan data file not found: " + path;
                var time = File.GetLastWriteTimeUtc(path);
                if (path == _path && time == _time)
                    return "";
                try
                {
                    Files = Parse(File.ReadAllLines(path));
                }
                catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException || ex is NullReferenceException)
                {
                    return "FileMan data file " + path + " cannot be read: " + ex.Message;
                }
                _path = path;
                _time = time;
                return "";
            }
        }

        private static Dictionary<string, FileData> Parse(string[] lines)
        {
            var files = new Dictionary<string, FileData>(StringComparer.OrdinalIgnoreCase);
            FileData file = null;
            Entry record = null;
            foreach (var text in lines)
            {
                var line = text.Trim();
                if (line == "" || line.StartsWith("#"))
                    continue;
                var word = line.Split(' ')[0];
                var rest = line.Substring(word.Length).Trim();
                var items = rest.Split('|');
                switch (word)
                {
                    case "FILE":
                        files[rest] = file = new FileData();
                        record = null;
                        continue;
                    case "FIELD":
                        file.Fields[items[0]] = new FieldDef { Name = items[1], Type = items[2][0], More = items.Length > 3 ? items[3] : "" };
                        continue;
                    case "XREF":
                        file.XRefs[items[0]] = items[1];
                        continue;
                    case "RECORD":
                        file.Records[int.Parse(rest, CultureInfo.InvariantCulture)] = record = new Entry();
                        continue;
                }
                var at = line.IndexOf('=');
                var key = line.Substring(0, at);
                var subs = new int[0];
                if (key.EndsWith("]"))
                {
                    subs = key.Substring(key.IndexOf('[') + 1).TrimEnd(']').Split(',').Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                    key = key.Substring(0, key.IndexOf('['));
                }
                var parts = key.Split('!');
                var entry = record;
                for (var i = 0; i < parts.Length - 1; i++)
                {
                    var entries = entry.Multiple(parts[i]);
                    if (!entries.TryGetValue(subs[i], out var sub))
                        entries[subs[i]] = sub = new Entry();
                    entry = sub;
                }
                entry.Values[parts[parts.Length - 1]] = line.Substring(at + 1);
            }
            return files;
        }
    }
}
