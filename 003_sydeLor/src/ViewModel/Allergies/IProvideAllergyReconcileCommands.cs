/*
 * The commands the allergy section offers on its rows beyond the common ones, which its details
 * dialog (ReactionDetailsViewModel) hands on.
 */
using System.Windows.Input;

namespace sydeLor.ViewModel.Allergies
{
    public interface IProvideAllergyReconcileCommands : IProvideReconcileCommands
    {
        ICommand RpmsEnteredInErrorCommand { get; }
        ICommand RpmsInactivateNoLongerAllergicCommand { get; }
        ICommand RpmsInactivateTolerableCommand { get; }
        ICommand RpmsReactivateCommand { get; }
    }
}
