/*
 * The base of the part's dialogs (local:BaseDialogView in their XAML): NORVOTRO's dialog window,
 * which routes its close and save commands, and the window's closing, to the view model it is
 * given as Context. The part's view models offer those commands through its own
 * ICloseCommandProvider and ISaveCommandProvider, handed on here as NORVOTRO's.
 */
using System.Windows.Input;
using sydeLor.ViewModel;

namespace sydeLor.Views
{
    public class BaseDialogView : NORVOTRO.Base.BaseDialogView
    {
        public new object Context
        {
            set
            {
                base.Context = value;
                if (value is ICloseCommandProvider || value is ISaveCommandProvider)
                {
                    var providers = new Providers(value);
                    if (value is ICloseCommandProvider)
                        CloseCommandProvider = providers;
                    if (value is ISaveCommandProvider)
                        SaveCommandProvider = providers;
                }
            }
        }

        private class Providers : NORVOTRO.Interface.ViewModel.ICloseCommandProvider, NORVOTRO.Interface.ViewModel.ISaveCommandProvider
        {
            private readonly object _viewModel;

            public Providers(object viewModel)
            {
                _viewModel = viewModel;
            }

            public ICommand CloseCommand => (_viewModel as ICloseCommandProvider)?.CloseCommand;

            public bool IsClosing => false;

            public ICommand SaveCommand => (_viewModel as ISaveCommandProvider)?.SaveCommand;
        }
    }
}
