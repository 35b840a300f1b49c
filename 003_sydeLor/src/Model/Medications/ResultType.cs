/*
 * The outcome of a check (ValidationResult).
 */
namespace sydeLor.Model.Medications
{
    public enum ResultType
    {
        None,
        Success,
        Warning,
        Error
    }
}
