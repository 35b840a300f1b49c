/*
 * Exposes a save command that an IDialogView can take as its provider.
 */
using System.Windows.Input;

namespace sydeLor.ViewModel
{
    public interface ISaveCommandProvider
    {
        ICommand SaveCommand { get; }
    }
}
