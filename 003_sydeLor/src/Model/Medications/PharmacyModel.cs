/*
 * Holds one pharmacy's contact details and the e-prescribing services it supports, filled either
 * field by field or by parsing one record string in the constructor. The parsed ServiceFlags
 * integer is a bit set tested against the ServiceLevel flags by HasServiceLevel, and MaxSigLength
 * is picked from two constants by the twelfth piece.
 */
using System;
using MSC.VC.Common;
using MSC.VC.Common.Extensions;
using sydeLor.Util;

namespace sydeLor.Model.Medications
{
    public class PharmacyModel : BaseModel
    {
        /// <summary>
        /// Only these two values ever reach MaxSigLength: MaxLengthDefault when piece 12 starts
        /// with "v10_6", MaxLengthNCPDP otherwise, including when piece 12 is empty.
        /// </summary>
        private const int MaxLengthNCPDP = 1000;
        private const int MaxLengthDefault = 140;
        public string Address { get; set; }
        public string City { get; set; }
        public string Distance { get; set; }
        public string IEN { get; set; }
        public int MaxSigLength { get; set; }
        public string PFax { get; set; }
        public string PPhone { get; set; }
        public int ServiceFlags { get; set; }
        public string State { get; set; }
        public string StoreName { get; set; }
        public string Type { get; set; }
        public string Zip { get; set; }

        public PharmacyModel()
        {
        }

        public PharmacyModel(string mString)
        {
            FromMString(mString);
        }

        public PharmacyModel(string ien, string storeName)
        {
            IEN = ien;
            StoreName = storeName;
        }
        /// <summary>
        /// Copies every public property that GetProperties returns, inherited ones included, from
        /// source onto this instance; reference values are shared, not duplicated.
        /// </summary>
        public void Clone(PharmacyModel source)
        {
            var type = typeof(PharmacyModel);
            foreach (var propertyInfo in type.GetProperties())
            {
                propertyInfo.SetValue(this, propertyInfo.GetValue(source, null), null);
            }

        }

        public string ToParamString()
        {
            return "";
        }

        private void FromMString(string mString)
        {
            // Fields map by fixed position: the Piece call without an index gives IEN and indexes
            // 2 to 12 fill the rest in order, so reordering the record string shifts every field.
            IEN = MFunctions.Piece(mString, MFunctions.U);
            StoreName = MFunctions.Piece(mString, MFunctions.U, 2);
            Address = MFunctions.Piece(mString, MFunctions.U, 3);
            City = MFunctions.Piece(mString, MFunctions.U, 4);
            State = MFunctions.Piece(mString, MFunctions.U, 5);
            Zip = MFunctions.Piece(mString, MFunctions.U, 6);
            PPhone = MFunctions.Piece(mString, MFunctions.U, 7);
            PFax = MFunctions.Piece(mString, MFunctions.U, 8);
            Distance = MFunctions.Piece(mString, MFunctions.U, 9);
            Type = MFunctions.Piece(mString, MFunctions.U, 10);
            ServiceFlags = MFunctions.Piece(mString, MFunctions.U, 11).ToIntDef(0);
            MaxSigLength = MFunctions.Piece(mString, MFunctions.U, 12).StartsWith("v10_6") ? MaxLengthDefault : MaxLengthNCPDP;
        }


        /// <summary>
        /// None is a special case, true only when no bit is set, because masking with zero would
        /// always match. Otherwise every bit of sl must be present: with ServiceFlags 3 (NewRx and
        /// Refill), Refill gives 3 &amp; 2 = 2, true, while Refill|Change gives 3 &amp; 6 = 2, not
        /// 6, false.
        /// </summary>
        public bool HasServiceLevel(ServiceLevel sl)
        {
            if (sl == ServiceLevel.None)
                return ServiceFlags == 0;

            return (ServiceFlags & (int)sl) == (int)sl;
        }


        [Flags]
        public enum ServiceLevel
        {
            None = 0b_0000_0000_0000, // 0x000
            NewRx = 0b_0000_0000_0001, // 0x001
            Refill = 0b_0000_0000_0010, // 0x002
            Change = 0b_0000_0000_0100, // 0x004
            RxFill = 0b_0000_0000_1000, // 0x008
            Cancel = 0b_0000_0001_0000, // 0x010
            MedHistory = 0b_0000_0010_0000, // 0x020
            Eligibility = 0b_0000_0100_0000, // 0x040
            ePA = 0b_0000_1000_0000, // 0x080
            Resupply = 0b_0001_0000_0000, // 0x100
            Census = 0b_0010_0000_0000, // 0x200
            CCR = 0b_0100_0000_0000, //0x400
            EPCS = 0b_1000_0000_0000 //0x800
        }
    }
}
