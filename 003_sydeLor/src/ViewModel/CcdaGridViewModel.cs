/*
 * Dialog view model whose two commands end the dialog through CloseCallback: closing passes null,
 * and saving passes whatever the CcdaGrid property holds.
 */
using System;
using System.Windows.Input;
using CDACommon.ViewModel;

namespace sydeLor.ViewModel
{
    public class CcdaGridViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        public Action<CcdaGridViewModel> CloseCallback { get; set; }
        /// <summary>
        /// Save sends this property, not the view model itself, so it must be assigned before
        /// saving or the callback receives null.
        /// </summary>
        public CcdaGridViewModel CcdaGrid { get; set; }

        public CcdaGridViewModel()
            : base()
        {

        }

        public bool IsClosing
        {
            get;
            private set;
        }

        public ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand",
                    _ =>
                    {
                        // Only the close path sets IsClosing; saving leaves it false.
                        IsClosing = true;
                        if (CloseCallback != null)
                            CloseCallback(null);
                    },
                    _ => true);
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                return GetCommand("SaveCommand",
                    _ =>
                    {
                        if (CloseCallback != null)
                            CloseCallback(CcdaGrid);
                    },
                    _ => true);
            }
        }

    }
}
