/*
 * Reports the outcome of an operation as a status flag, a code and a message. The two-argument
 * constructor assumes failure, and the three-argument one takes the status given.
 */
using System;

namespace NORVOTRO.Model
{
    public class OperationResult
    {
        /// <summary>
        /// Nullable, but both constructors store true or false; only a later assignment through
        /// StatusOk can make it null.
        /// </summary>
        private Nullable<bool> myStatusOk;
        private long myCode;
        private string myMessage;

        public Nullable<bool> StatusOk
        {
            get { return myStatusOk; }
            set { myStatusOk = value; }
        }

        public long Code
        {
            get { return myCode; }
            set { myCode = value; }
        }

        public string Message
        {
            get { return myMessage; }
            set { myMessage = value; }
        }

        public OperationResult(long code, string message)
        {
            Code = code;
            Message = message;
            StatusOk = false;
        }

        public OperationResult(long code, string message, bool status)
        {
            Code = code;
            Message = message;
            StatusOk = status;
        }

        /// <summary>The code as the server's reply gives it (the reconciliation part's form); no number is 0.</summary>
        public OperationResult(string code, string message, bool status) : this(long.TryParse(code, out var value) ? value : 0, message, status)
        {
        }
    }
}
