/*
 * Parses one delimited allergy record into IEN, causative agent, severity and symptoms by
 * position, using MFunctions.Piece with MFunctions.U.
 */
namespace sydeLor.Model
{
    using MSC.VC.Common;

    public class PatientAllergiesModel
    {
        private string _Allergy;
        private string _CausativeAgent;
        private string _Severity;
        private string _Symptoms;

        public PatientAllergiesModel()
        {
        }

        public PatientAllergiesModel(string Record)
        {
            FromRecord(Record);
        }

        /// <summary>
        /// The IEN is stored in the field _Allergy.
        /// </summary>
        public string IEN
        {
            get { return this._Allergy; }
            set { this._Allergy = value; }
        }

        public string CausativeAgent
        {
            get { return this._CausativeAgent; }
            set { this._CausativeAgent = value; }
        }

        public string Severity
        {
            get { return this._Severity; }
            set { this._Severity = value; }
        }

        public string Symptoms
        {
            get { return this._Symptoms; }
            set { this._Symptoms = value; }
        }

        public void FromRecord(string Record)
        {
            this.IEN = MFunctions.Piece(Record, MFunctions.U);
            this.CausativeAgent = MFunctions.Piece(Record, MFunctions.U, 2);
            // Severity and symptoms are read only when the record has more than two pieces. A
            // two-piece record leaves them null on a new object, or unchanged on a reused one.
            if (MFunctions.PieceCount(Record, MFunctions.U) > 2)
            {
                this.Severity = MFunctions.Piece(Record, MFunctions.U, 3);
                this.Symptoms = MFunctions.Piece(Record, MFunctions.U, 4);
            }
        }
    }
}
