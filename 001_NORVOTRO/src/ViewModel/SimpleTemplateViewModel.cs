/*
 * View model for a simple template dialog that returns its text through CloseCallback: saving
 * passes TemplateText and closing passes null. Both commands can always execute, so a hosting
 * BaseDialogView never cancels a close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Templates;
using System.Runtime.InteropServices;
using NORVOTRO.Model;
using NORVOTRO.View;
using NORVOTRO.Model.Repository;
using System.Windows.Input;
using NORVOTRO.Base;

namespace NORVOTRO.ViewModel
{
    public class SimpleTemplateViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {

        public Action<string> CloseCallback { get; set; }
        string _templateText;

        public string TemplateText
        {
            get { return _templateText; }
            set
            {
                _templateText = value;
                NotifyPropertyChanged("TemplateText");
            }
        }
        public bool IsClosing { get; private set; }

        public ICommand CloseCommand { get { return GetCommand("CloseCommand", _ =>
        {
            // IsClosing becomes true only here, never on the save path.
            IsClosing = true;
            if (CloseCallback != null)
                CloseCallback(null);
        }, _ => true); } }
        public ICommand SaveCommand { get { return GetCommand("SaveCommand", _ =>
        {
            if (CloseCallback != null)
                CloseCallback(TemplateText);
        }, _ => true); } }
    }
}
