/*
 * Shows messages to the user by severity and asks questions. Ask returns an InteractionResult,
 * titles are optional, and implementations must be disposed.
 */
using System;
namespace CDACommon.Service.Message
{
    public interface IMessageService : IDisposable
    {
        InteractionResult Ask(string message, QuestionType qType, string title = null, bool isWarning = false);
        void Info(string message, string title = null);
        void Warn(string message, string title = null);
        void Error(string message, string title = null);
        void Error(string message, Exception ex, string title = null);
        void Debug(string message, string title = null);
    }
}
