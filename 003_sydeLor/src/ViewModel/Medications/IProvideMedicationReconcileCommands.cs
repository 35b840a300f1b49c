/*
 * The commands the medication section offers on its rows, which its details dialog
 * (MedDetailsViewModel) hands on.
 */
using System.Windows.Input;

namespace sydeLor.ViewModel.Medications
{
    public interface IProvideMedicationReconcileCommands : IProvideReconcileCommands
    {
        ICommand MedsAddNVCommand { get; }
        ICommand MedsAddOPCommand { get; }
        ICommand MedsDiscontinueCommand { get; }
        ICommand MedsRenewCommand { get; }
        ICommand SourceDoNotAddDiscontinueCommand { get; }
    }
}
