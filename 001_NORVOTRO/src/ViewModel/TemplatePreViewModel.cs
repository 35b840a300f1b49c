/*
 * View model for the template preview dialog, holding the preview text and the font settings the
 * view binds to. Setting FontSizeSelectorValue also sets FontSize, so both raise change notices,
 * and the constructor starts both at 12. Saving hands the stored Template back through
 * CloseCallback, and closing hands back null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Templates;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Input;
using NORVOTRO.Base;

namespace NORVOTRO.ViewModel
{
    public class TemplatePreViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        /// <summary>
        /// Both are write-only from outside, and save returns the same Template the preview was
        /// given.
        /// </summary>
        public Action<Template> CloseCallback { private get; set; }
        public Template Template { private get; set; }

        public float FontSize
        {
            get { return _fontSize; }
            set { _fontSize = value; NotifyPropertyChanged("FontSize"); }

        }

        public float FontSizeSelectorValue
        {
            get { return _fontSizeSelectorValue; }
            set
            {
                _fontSizeSelectorValue = value;
                FontSize = _fontSizeSelectorValue;
                NotifyPropertyChanged("FontSizeSelectorValue");
            }
        }

        public FontFamily FontFamily
        {
            get { return _fontFamily; }
            set
            {
                _fontFamily = value;
                NotifyPropertyChanged("FontFamily");
            }
        }

        /// <summary>
        /// Raises no change notice, so it must be filled before the view model is bound, as
        /// TemplateViewModel's preview does.
        /// </summary>
        public string TemplateText { get; set; }

        FontFamily _fontFamily;
        float _fontSize;
        float _fontSizeSelectorValue;

        public TemplatePreViewModel()
        {
            // default values when first open this dialogue
            FontSizeSelectorValue = 12.0F;
        }

        public bool IsClosing { get; private set; }

        public ICommand CloseCommand { get { return GetCommand("CloseCommand", _ =>
        {
            IsClosing = true;
            if (CloseCallback != null)
                CloseCallback(null);
        }, _ => true); } }
        public ICommand SaveCommand { get { return GetCommand("SaveCommand", _ =>
        {
            if (CloseCallback != null)
                CloseCallback(Template);
        }, _ => true); } }
    }
}
