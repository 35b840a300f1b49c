/*
 * Exposes a close command that an IDialogView can take as its provider.
 */
using System.Windows.Input;

namespace sydeLor.ViewModel
{
    public interface ICloseCommandProvider
    {
        ICommand CloseCommand { get; }
    }
}
