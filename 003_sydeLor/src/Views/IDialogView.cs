/*
 * Extends IView into a dialog that can be shown modeless or modal, optionally with an owner
 * window, and closed, with pluggable save and close command providers.
 */
using sydeLor.ViewModel;

namespace sydeLor.Views
{
    public interface IDialogView : IView {
        ICloseCommandProvider CloseCommandProvider { get; set; }
        ISaveCommandProvider SaveCommandProvider { get; set; }
        bool CloseOnSave { get; set; }
        void Show();
        void Show(System.Windows.Window owner);
        System.Nullable<bool> ShowDialog();
        System.Nullable<bool> ShowDialog(System.Windows.Window owner);
        void Close();
    }
}
