/*
 * Declares a write-only Context property through which a view receives its data object.
 */
namespace sydeLor.Views
{
    public interface IView
    {
        object Context { set; }
    }
}
