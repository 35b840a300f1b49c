/*
 * Records the outcome of a check as success, warning or error with a message and title, and later
 * shows it through MessageService unless suppressed.
 */
using CDACommon.Service.Message;

namespace sydeLor.Model.Medications
{
    public class ValidationResult
    {
        public ValidationResult()
        {
            Result = ResultType.Success;
        }

        /// <summary>
        /// isError picks Error when true, the default, and Warning when false; Success comes only
        /// from the parameterless constructor or SetSuccess.
        /// </summary>
        public ValidationResult(string message, string title, bool isError = true)
        {
            MessageTitle = title;
            Message = message;
            Result = isError ? ResultType.Error : ResultType.Warning;
        }

        public string Message { get; set; }
        public string MessageTitle { get; set; }
        public ResultType Result { get; set; }
        public bool SuppressMessage { get; set; }


        public void SetErrorMessage(string message, string title)
        {
            Message = message;
            MessageTitle = title;
            Result = ResultType.Error;
        }

        public void SetSuccess()
        {
            Message = MessageTitle = null;
            Result = ResultType.Success;
        }

        public void SetWarning(string message, string title)
        {
            Message = message;
            MessageTitle = title;
            Result = ResultType.Warning;
        }

        /// <summary>
        /// Success shows nothing, and SuppressMessage blocks warnings and errors as well. No setter
        /// resets SuppressMessage, so it persists across outcome changes.
        /// </summary>
        public void ShowMessage()
        {
            if (SuppressMessage) { return; }
            if (Result == ResultType.Warning)
            {
                MessageService.WarnMessage(Message, MessageTitle);
            }
            else if (Result == ResultType.Error)
            {
                MessageService.ErrorMessage(Message, MessageTitle);
            }
        }
    }
}
