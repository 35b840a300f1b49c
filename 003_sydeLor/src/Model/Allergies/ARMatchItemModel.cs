/*
 * Parses one match-tree entry from raw text into IEN, name, target global, reaction code and
 * parent IEN; assigning RawData parses again, so these fields follow the latest text.
 */
using System;
using System.Linq;

namespace sydeLor.Model.Allergies
{
    public class ARMatchItemModel
    {
        /// <summary>
        /// Sentinel IEN for the root entry and the ParentIEN of entries whose fifth piece is "TOP".
        /// </summary>
        public const int ARMATCH_ROOT_IEN = -999;

        private string _rawData = "";

        public ARMatchItemModel(string rawData)
        {
            ParentIEN = null;
            RawData = rawData;
        }

        public int IEN { get; set; }

        public string Name { get; set; }

        public int? ParentIEN { get; set; }

        public string RawData
        {
            get { return _rawData; }
            set
            {
                _rawData = value;
                ParseRawData();
            }
        }

        public string ReactionCode { get; set; }

        public string TargetGlobal { get; set; }

        /// <summary>
        /// With '^', "12^X^G^R^TOP" gives IEN 12, Name X, TargetGlobal G, ReactionCode R and
        /// ParentIEN -999; fewer than five pieces throws IndexOutOfRangeException, and a
        /// non-numeric IEN or parent piece keeps the earlier value. Without '^', the whole text
        /// becomes Name, with the root IEN and no parent.
        /// </summary>
        private void ParseRawData()
        {
            if (RawData.Contains('^'))
            {
                string[] parts = RawData.Split('^');
                int num;
                if (Int32.TryParse(parts[0], out num))
                    IEN = num;
                Name = parts[1];
                TargetGlobal = parts[2];
                ReactionCode = parts[3];
                if (parts[4] == "TOP")
                    ParentIEN = ARMATCH_ROOT_IEN;
                else
                if (Int32.TryParse(parts[4], out num))
                    ParentIEN = num;
            }
            else
            {
                IEN = ARMATCH_ROOT_IEN;
                Name = RawData;
                ParentIEN = null;
            }
        }
    }
}
