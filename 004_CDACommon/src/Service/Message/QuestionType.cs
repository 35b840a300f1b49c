/*
 * Answer choices that a question can offer the user.
 */
namespace CDACommon.Service.Message
{
    public enum QuestionType
    {
        YesNo,
        OkCancel,
        RetryCancel,
        YesNoCancel
    }
}
