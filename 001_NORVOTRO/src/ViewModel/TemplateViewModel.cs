/*
 * View model for the template entry dialog, which hosts a Windows Forms template view in TView.
 * Setting TemplateID looks the template up and keeps its content in TemplateStr. Font size changes
 * are pushed down through the controls of the hosted panel. PreviewCommand renders the template's
 * text into a modal preview dialog. Closing asks for confirmation before returning null through
 * CloseCallback, while saving returns Template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Templates;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Input;
using NORVOTRO.Base;
using NORVOTRO.Util;
using System.Windows.Forms;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.View;

namespace NORVOTRO.ViewModel
{
    public class TemplateViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        public Action<Template> CloseCallback { get; set; }
        public Template Template { get; set; }
        public TemplateView TView { get; set; }
        private string _templateID;
        public string TemplateStr { get; set; }

        /// <summary>
        /// The getter returns only the ID part. The setter reads the incoming value as an ID and a
        /// name through its first and second '^' pieces.
        /// </summary>
        public string TemplateID
        {
            get { return _templateID; }
            set
            {
                string templateID;
                string templateName;
                templateID = value.Piece("^", 1);
                templateName = value.Piece("^", 2);
                var templateFound = TemplateRepo.TemplateIDInfo(templateID);
                // An empty lookup clears TemplateStr and shows the missing-template message, but
                // leaves the previous _templateID in place.
                if (templateFound == "")
                {
                    TemplateStr = "";
                    ShowMessage("Template: " + templateName + "  Template ID (" + templateID + ") does not exist!\r\n\r\n" + "The templates must reside in the SHARED TEMPLATES folder.\r\n\r\n    BGO IPL CARE TEMPLATE   List of TIU Termplates for IPL Care Notes\r\n    BGO IPL GOAL TEMPLATE   List of TIU Termplates for IPL Goal Notes\r\n    BGO IPL VISIT TEMPLATE   List of TIU Termplates for IPL Visit Notes", "Missing Template " + templateID);
                }
                else
                {
                    TemplateStr = templateFound;
                    _templateID = templateID;
                }
            }
        }
        bool _allButtonVisible;
        bool _noneButtonVisible;
        /// <summary>
        /// Both visibility flags raise change notices so the view's All and None buttons follow
        /// them.
        /// </summary>
        public bool AllButtonVisible
        {
            get { return _allButtonVisible; }
            set
            {
                _allButtonVisible = value;
                NotifyPropertyChanged("AllButtonVisible");
            }
        }
        public bool NoneButtonVisible
        {
            get { return _noneButtonVisible; }
            set
            {
                _noneButtonVisible = value;
                NotifyPropertyChanged("NoneButtonVisible");
            }
        }

        float _fontSizeSelectorValue;

        public float FontSizeSelectorValue
        {
            get
            {
                // A value of 5 or less, including the initial 0, is replaced by the hosted panel's
                // current font size, so TView must be set before the first read.
                if (_fontSizeSelectorValue <= 5.0F)
                  _fontSizeSelectorValue = TView.MainPanel.Font.Size;
                return _fontSizeSelectorValue;

            }
            set
            {
                // The setter rebuilds the panel font with the same family and the new size. It
                // then walks the controls breadth first from MainPanel.Controls[0], giving each
                // one the panel font; a value of 14 gives every control in that subtree a 14-point
                // font.
                _fontSizeSelectorValue = value;
                // Resize the display font if there is a template view attached and running
                if (TView != null)
                {
                    // Layout stays suspended for the whole walk, so controls are not laid out once
                    // per font change. ResumeLayout(false) and the redraw still run after an
                    // error, because the catch only reports it.
                    TView.MainPanel.SuspendLayout();
                    try
                    {
                        FontFamily orgFamily = TView.MainPanel.Font.FontFamily;
                        TView.MainPanel.Font = new System.Drawing.Font(orgFamily, System.Convert.ToSingle(_fontSizeSelectorValue));
                        System.Collections.Generic.Queue<System.Windows.Forms.Control> myQueue = new System.Collections.Generic.Queue<System.Windows.Forms.Control>();
                        myQueue.Enqueue(TView.MainPanel.Controls[0]);
                        while (myQueue.Count > 0)
                        {
                            System.Windows.Forms.Control cc = myQueue.Dequeue();
                            foreach (System.Windows.Forms.Control t in cc.Controls)
                                myQueue.Enqueue(t);
                            cc.Font = TView.MainPanel.Font;
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show("FontSize change " + ex.Message, "Change Font Size Error");
                    };
                    TView.MainPanel.ResumeLayout(false);
                    TView.InvalidateVisual();
                }
                // The notice is raised even with no TView attached, when only the stored value
                // changes.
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
        FontFamily _fontFamily;

        public ICommand PreviewCommand
        {
            get
            {
                // The template's boilerplate lines are copied into a list that GetText receives by
                // reference. The resulting lines are joined with no separator into the preview
                // text, under a wait cursor released at the end of the using block.
                return GetCommand("PreviewCommand", _ =>
                {
                    TemplatePreViewModel progress = new TemplatePreViewModel() { Title = "Preview Template", Template = this.Template };
                    TemplatePreView dlg = new TemplatePreView();
                    List<string> taggedText;
                    using (BusyCursor cursor = new BusyCursor(System.Windows.Input.Cursors.Wait))
                    {
                        taggedText = (Template.FBoilerplate).ToList();
                        Template.View.GetText(ref taggedText, true);
                        foreach (string line in taggedText)
                            progress.TemplateText = progress.TemplateText + line;
                    }
                    // Context is assigned only after TemplateText is complete, since that property
                    // raises no change notice. The callback closes the preview through
                    // BaseDialogView.Close for both save and close.
                    dlg.Context = progress;
                    progress.CloseCallback = (pr) =>
                    {
                        dlg.Close();
                    };
                    dlg.ShowDialog();
                }, _ => true);
            }
        }

        public ICommand NoneButtonCommand
        {
            get
            {
                return GetCommand("NoneButtonCommand", _ =>
                {
                    try
                    {
                        AllNoneInProcess = true;
                        AllNoneInProcess = false;
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show(ex.Message, "NoneButtonCommand failed");
                    }
                }, _ => true);
            }
        }


        public bool AllNoneInProcess { get; set; }

        public ICommand AllButtonCommand
        {
            get
            {
                return GetCommand("AllButtonCommand", _ =>
                {
                    try
                    {
                        AllNoneInProcess = true;
                        AllNoneInProcess = false;
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show(ex.Message, "AllButtonCommand failed");
                    }

                }, _ => true);
            }
        }

        public bool IsClosing { get; private set; }

        public ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand", _ =>
                {
                    // Only a Yes answer sets IsClosing and sends null through CloseCallback; No
                    // leaves both untouched.
                    DialogResult result = System.Windows.Forms.MessageBox.Show("If you cancel the dialog now, any entered data will be discarded.  Are you certain you wish to do this?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (result == DialogResult.Yes)
                    {
                        IsClosing = true;
                        if (CloseCallback != null)
                            CloseCallback(null);
                    }
                }, _ => true);
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                return GetCommand("SaveCommand", _ =>
                {
                    // Passes back the Template object itself; no copy is made here.
                    if (CloseCallback != null)
                        CloseCallback(Template);
                }, _ => true);
            }
        }
    }
}
