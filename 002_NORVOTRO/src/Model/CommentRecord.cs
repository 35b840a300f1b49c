/*
 * Models one comment on a problem and converts it to and from caret-delimited records. A static
 * KeyedRecords instance is loaded once with a header naming each field. It maps field names to
 * positions, so FromRecord can read a split row by name. ToRecords writes the editable fields back
 * as one caret-joined string. New instances are stamped with the session host time and the current
 * user's handle.
 */
using System;
using System.Collections.Generic;
using MSC.VC.Common;
using NORVOTRO.Base;
using NORVOTRO.Util;

namespace NORVOTRO.Model
{
    public class CommentRecord : BaseModel
    {
        /// <summary>
        /// Shared by all instances. Its layout is registered in the static constructor, which the
        /// runtime runs before FromRecord can use it.
        /// </summary>
        private static readonly KeyedRecords _kRecs = new KeyedRecords();

        private string _narrative;

        /// <summary>
        /// Requires an active VC session and user, since both are read here to fill EnteredDate and
        /// EnteredBy.
        /// </summary>
        public CommentRecord()
        {
            CommentIEN = 0;
            Number = "";
            Narrative = "";
            EnteredDate = VCInit.VCSession().HostDateTime;
            EnteredBy = VCInit.VCUser().Handle.ToString();
            DBFlag = RPCPrepareAction.JustShow;
        }

        static CommentRecord()
        {
            // The first piece, N, is the record type tag, and each later name is indexed by its
            // position. So Problem IEN is index 1, Narrative is index 5 and Comment ID is index 9.
            _kRecs.AddKeyedRecord("N^Problem IEN^Comment IEN^Facility IEN^Comment Number^Narrative^Status^Entered Date^Entered By^Comment ID");
        }

        public long ProblemIEN { get; set; }

        public long CommentIEN { get; set; }

        public int FacilityIEN { get; set; }

        public string Number { get; set; }

        public string Narrative
        {
            get { return _narrative; }
            set
            {
                // Skips the assignment and notification when the text is unchanged.
                if (_narrative == value) return;

                _narrative = value;
                NotifyPropertyChanged("Narrative");
            }
        }

        public string Status { get; set; }

        public DateTime EnteredDate { get; set; }
        public string EnteredBy { get; set; }

        /// <summary>Who entered the comment (the entered-by value).</summary>
        public string Author { get => EnteredBy; set => EnteredBy = value; }

        /// <summary>The comment's IEN (CommentIEN).</summary>
        public long IEN { get => CommentIEN; set => CommentIEN = value; }

        /// <summary>Whether the comment is marked for deletion when the problem is saved: DBFlag Delete.</summary>
        public DeleteManager.DeleteStatus CommentStatus
        {
            get => DBFlag == RPCPrepareAction.Delete ? DeleteManager.DeleteStatus.Delete : DeleteManager.DeleteStatus.Empty;
            set => DBFlag = value == DeleteManager.DeleteStatus.Delete ? RPCPrepareAction.Delete : RPCPrepareAction.JustShow;
        }

        /// <summary>What saving does with the comment; a comment read from the server is only shown.</summary>
        public RPCPrepareAction DBFlag { get; set; }
        public string CommentID { get; set; }

        /// <summary>
        /// recRow[0] must be a registered type tag, and the row needs at least ten pieces or
        /// indexing throws. The constructor runs first, so its session defaults are overwritten by
        /// the row values.
        /// </summary>
        /// <summary>The comment of one caret-delimited row ("N^problem IEN^...").</summary>
        public static CommentRecord FromRecord(string recRow)
        {
            return FromRecord(recRow.Split('^'));
        }

        public static CommentRecord FromRecord(string[] recRow)
        {
            CommentRecord record = new CommentRecord();

            Dictionary<string, string> kVs = _kRecs.GetKeyedValues(recRow);

            record.ProblemIEN = kVs["Problem IEN"].ToLongDef(0);
            record.CommentIEN = kVs["Comment IEN"].ToLongDef(0);
            record.FacilityIEN = kVs["Facility IEN"].ToIntDef(0);
            record.Number = kVs["Comment Number"];
            record.Narrative = kVs["Narrative"];
            record.Status = kVs["Status"];
            // The raw Entered Date text is converted with DateFunctions.FMDateStrToDate.
            record.EnteredDate = DateFunctions.FMDateStrToDate(kVs["Entered Date"]);
            record.EnteredBy = kVs["Entered By"];
            record.CommentID = kVs["Comment ID"];

            return record;
        }

        /// <summary>
        /// Writes only the first six fields, in header order and without the type tag. Entered
        /// date, entered by and comment ID are omitted. Example: problem 12, comment 3, facility
        /// 500, number 1, narrative Stable and status A give "12^3^500^1^Stable^A".
        /// </summary>
        public static IList<string> ToRecords(CommentRecord record)
        {
            List<string> recRows = new List<string>();

            AddRecRow(recRows,
                        record.ProblemIEN.ToString(),
                        record.CommentIEN.ToString(),
                        record.FacilityIEN.ToString(),
                        record.Number,
                        record.Narrative,
                        record.Status
                        );

            return recRows;

        }

        private static void AddRecRow(IList<string> recRows, params string[] rowData)
        {
            // string.Join writes a null entry as an empty piece, so the field count stays fixed.
            string record = string.Join("^", rowData);
            recRows.Add(record);

            return;
        }

        /// <summary>
        /// Maps each record type tag to an index from field name to position in the split row.
        /// </summary>
        private class KeyedRecords
        {
            private Dictionary<string, Dictionary<string, int>> _indexes = new Dictionary<string, Dictionary<string, int>>();

            public Dictionary<string, string> GetKeyedValues(string[] parts)
            {
                string recordType = parts[0];

                Dictionary<string, string> rec = new Dictionary<string, string>();

                // Throws KeyNotFoundException when the row's type tag was never registered.
                Dictionary<string, int> index = _indexes[recordType];
                foreach (var kSet in index)
                {
                    rec.Add(kSet.Key, parts[kSet.Value]);
                }

                return rec;
            }

            public void AddKeyedRecord(string s)
            {
                string[] parts = s.Split(new[] { '^' });
                string keyType = parts[0];
                Dictionary<string, int> index = new Dictionary<string, int>();
                // Add throws if the same type tag is registered twice. A duplicate field name
                // within one header also throws at the index.Add below.
                _indexes.Add(keyType, index);

                for (int i = 1; i < parts.Length; i++)
                {
                    index.Add(parts[i], i);
                }
            }
        }
    }
}
