/*
 * Views take their view model through a write-only Context, and dialog views add show, modal show
 * and close.
 */
namespace NORVOTRO.Interface.View
{
    public interface IView
    {
        object Context { set; }
    }

    public interface IDialogView : IView
    {
        ViewModel.ICloseCommandProvider CloseCommandProvider { get; set; }

        void Show();
        bool? ShowDialog();
        void Close();
    }
}
