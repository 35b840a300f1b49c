/*
 * Pairs a display text with a numeric id, where -1 stands for no id, and raises property-change
 * notices when either part changes through a setter. Values compare by text, ignoring case, and
 * then by id. The Equals overloads reuse CompareTo, so equality against a StringId needs both
 * parts to match, against a string checks the text only, and against a number checks the id only.
 * ToMumps and SIEN write an empty id for -1.
 */
namespace NORVOTRO.Model {
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;
    using Base;

    [ComVisible (false)]
    public class StringId : BaseModel, IComparable, IEquatable<StringId>, IEquatable<string>, IEquatable<long>, IEquatable<int> {

        private long _id;
        private string _str;

        public long IEN {
            get { return _id; }
            set {
                if (value != _id) {
                    _id = value;
                    NotifyPropertyChanged ("IEN");
                }
            }
        }

        public string Str {
            get { return _str; }
            set {
                // Case-only edits are dropped: with Str "ABC", setting "abc" keeps "ABC" and
                // raises no notice.
                if (string.Compare (value, _str, StringComparison.OrdinalIgnoreCase) != 0) {
                    _str = value;
                    NotifyPropertyChanged ("Str");
                }
            }
        }

        /// <summary>
        /// Text form of the id, which is "" when the id is -1. Setting text that does not parse as
        /// a long stores -1, and the change is announced under the name IEN.
        /// </summary>
        public string SIEN {
            get { return _id != -1 ? _id.ToString () : ""; }
            set {
                long i;
                if (!long.TryParse (value, out i))
                    i = -1;
                if (i != _id) {
                    _id = i;
                    NotifyPropertyChanged ("IEN");
                }
            }
        }

        public StringId () {
            _str = string.Empty;
            _id = -1;
        }

        /// <summary>
        /// The parameterized constructors write the fields directly, so they raise no notices.
        /// </summary>
        public StringId (string name, long ien) {
            _str = name;
            _id = ien;
        }

        public StringId (string s, string ien) {
            _str = s;
            if (!long.TryParse (ien, out _id)) {
                _id = -1;
            }
        }

        /// <summary>
        /// Takes the id from index 0 and the text from index 1, so the array needs at least two
        /// items; an id that does not parse becomes -1.
        /// </summary>
        public StringId (string[] idName) {
            _str = idName[1];
            if (!long.TryParse (idName[0], out _id)) {
                _id = -1;
            }
        }

        public override string ToString () {
            return _str;
        }

        /// <summary>The number as the reconciliation part names it (IEN).</summary>
        public long Id { get => IEN; set => IEN = value; }

        /// <summary>Picked in a list of choices (the reconciliation part's home medication explanations).</summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// Writes id^text, so 42 and "CLINIC" give "42^CLINIC", and an id of -1 gives "^CLINIC".
        /// </summary>
        public string ToMumps () {
            return (_id != -1 ? _id.ToString () : "") + "^" + _str;
        }

        public bool Contains (string substr) {
            return _str.Contains (substr);
        }

        /// <summary>
        /// Dispatches on the runtime type: an object whose type is exactly StringId gets the
        /// two-part comparison, and any type other than string, long or int throws.
        /// </summary>
        public int CompareTo (object obj) {
            if (obj.GetType () == typeof (StringId))
                return CompareTo (obj as StringId);
            if (obj is string)
                return CompareTo ((string)obj);
            if (obj is long)
                return CompareTo ((long)obj);
            if (obj is int)
                return CompareTo ((int)obj);

            throw new ApplicationException ("StringId: CompareTo(Object).  Object is not a StringId.");
        }

        /// <summary>
        /// Text decides first, ignoring case, and only equal texts fall back to the id, so ("a",5)
        /// sorts before ("B",1) and ("a",1) before ("A",5).
        /// </summary>
        public int CompareTo (StringId to) {
            int c = CompareTo (to.Str);
            if (c == 0) {
                if (IEN < to.IEN)
                    c = -1;
                else if (IEN > to.IEN)
                    c = 1;
            }
            return c;
        }

        public int CompareTo (string arg) {
            return string.Compare (_str, arg, StringComparison.OrdinalIgnoreCase);
        }

        public int CompareTo (long arg) {
            int c = 0;
            if (IEN < arg)
                c = -1;
            if (IEN > arg)
                c = 1;
            return c;
        }

        public int CompareTo (int arg) {
            int c = 0;
            if (IEN < arg)
                c = -1;
            if (IEN > arg)
                c = 1;
            return c;
        }

        public bool Equals (StringId right) {
            return CompareTo (right) == 0;
        }

        public bool Equals (string right) {
            return CompareTo (right) == 0;
        }

        public bool Equals (long right) {
            return CompareTo (right) == 0;
        }

        public bool Equals (int right) {
            return CompareTo (right) == 0;
        }

        /// <summary>
        /// When both sides are StringId, both parts must match. When only one side is, that side's
        /// own Equals is called, and otherwise object.Equals decides.
        /// </summary>
        public static bool Equals (object l, object r) {
            if (l.GetType () == typeof (StringId))
                return r is StringId ? ((StringId) l).Equals ((StringId) r) : l.Equals (r);
            if (r.GetType () == typeof (StringId))
                return l is StringId ? ((StringId) r).Equals ((StringId) l) : r.Equals (l);
            return object.Equals (l, r);
        }

        public string ToUpper () {
            return _str.ToUpper ();
        }

        public string ToLower () {
            return _str.ToLower ();
        }

        /// <summary>
        /// Lowercases first so that all-caps text changes too: "JOHN SMITH" becomes "John Smith"
        /// under the current thread's culture.
        /// </summary>
        public string ToTitleCase () {
            return Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase (_str.ToLower ());
        }

        /// <summary>
        /// Goes through the setters, so notices fire for changed values, and a text that differs
        /// only in case is not copied.
        /// </summary>
        public void Copy (StringId from) {
            Str = from.Str;
            IEN = from.IEN;
        }

        public StringId Clone () {
            return new StringId (Str, IEN);
        }
    }
}
