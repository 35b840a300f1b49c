/*
 * The commands a reconciliation section offers on its rows, which its details dialog hands on.
 */
using System.Windows.Input;

namespace sydeLor.ViewModel
{
    public interface IProvideReconcileCommands
    {
        ICommand RpmsChangeCommand { get; }
        ICommand RpmsDeleteCommand { get; }
        ICommand RpmsReviewedNoActionCommand { get; }
        ICommand SourceAddCommand { get; }
        ICommand SourceDoNotAddNotSignificantCommand { get; }
        ICommand SourceDoNotAddRedundantCommand { get; }
    }
}
