/*
 * Backs a dialog for free provider text. SaveCommand passes the trimmed text to CloseCallback,
 * while CloseCommand sets IsClosing and passes null, so the caller can tell a cancel from a save.
 */
using System;
using System.Windows.Input;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;

namespace NORVOTRO.ViewModel {
   public class AddProviderTextViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider {
      #region Properties
      public double Left { get; set; }
      public double Top { get; set; }
      public string ProviderText {
         get { return _providerText; }
         // The value is trimmed on every set, so whitespace-only input becomes empty and keeps
         // SaveCommand disabled; setting null throws.
         set { _providerText = value.Trim(); NotifyPropertyChanged("ProviderText"); }
      }

      /// <summary>
      /// Function invoked by the CloseCommand
      /// </summary>
      public Action<string> CloseCallback { get; set; }

      public ICommand CloseCommand {
         get {
            return GetCommand("CloseCommand",
                               _ => {
                                  IsClosing = true;
                                  if ( CloseCallback != null ) {
                                     CloseCallback(null);
                                  }
                               },
                               _ => true);
         }
      }
      #endregion

      #region Commands
      public bool IsClosing { get; private set; }

      public ICommand SaveCommand {
         get {
            // Unlike the close path, saving leaves IsClosing false. The command is enabled only
            // for non-empty trimmed text, so "  " cannot be saved.
            return GetCommand("SaveCommand",
                              parameter => {
                                 if ( CloseCallback != null ) {
                                    CloseCallback(ProviderText);
                                 }
                              },
                              parameter => ProviderText.Length > 0);
         }
      }
      #endregion Commands

      private string _providerText = "";
   }
}
