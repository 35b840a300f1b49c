/*
 * Contracts that connect views to view models: a busy flag, the common view model shape with
 * title, parent and progress animation, a model-carrying generic variant, and providers of save
 * and close commands. BaseDialogView hooks those providers into its Save, Close and Closing
 * handling.
 */
using System.ComponentModel;
using NORVOTRO.Model;
using System.Windows.Input;
using NORVOTRO.Interface.Util;

namespace NORVOTRO.Interface.ViewModel {

    public interface INotifyBusy
    {
        bool IsBusy { get; set; }
    }

    #region Base view model interfaces

    /// <summary>
    /// Base Interface for IBaseModel and SubModels, can be used as typeparam restriction in generic: <TModel>
    /// </summary>
    public interface IBaseViewModel:INotifyPropertyChanged, IProgressAnimationNotifier
    {
        string Title { get; set; }
        object Parent { get; set; }
    }

    public interface ISaveCommandProvider
    {
        ICommand SaveCommand { get; }
    }
    /// <summary>
    /// Base Interface for ViewModels
    /// </summary>
    /// <typeparam name="TModel"></typeparam>
    public interface IBaseViewModel<TModel>: INotifyPropertyChanged
    {
        TModel Model { get; set; }
        /// <summary>
        /// Public on this interface, so other objects can raise change notification on the view
        /// model's behalf.
        /// </summary>
        void NotifyPropertyChanged(string propertyName);
    }

    /// <summary>
    /// Used by Views to ensure they completely close
    /// </summary>
    public interface ICloseCommandProvider
    {
        ICommand CloseCommand { get; }
        bool IsClosing { get; }
    }

    #endregion

}
