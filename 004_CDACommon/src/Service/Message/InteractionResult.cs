/*
 * Answers to a question; NoResponse is the value for when no answer is given.
 */
namespace CDACommon.Service.Message
{
    public enum InteractionResult
    {
        Yes,
        No,
        Ok,
        Cancel,
        NoResponse,
        Retry
    }
}
