/*
 * Four order kinds, numbered 0 to 3 in the declared order.
 */
namespace sydeLor.Model
{
    public enum OrderType
    {
        IV, NonVA, Inpatient, Outpatient
    }
}
