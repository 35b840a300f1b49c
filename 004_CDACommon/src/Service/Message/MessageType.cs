/*
 * Kinds of user message: the IMessageService severities plus Question.
 */
namespace CDACommon.Service.Message
{
    public enum MessageType
    {
        Info,
        Warning,
        Error,
        Debug,
        Question
    }
}
