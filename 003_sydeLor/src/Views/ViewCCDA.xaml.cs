/*
 * Renders source XML in a browser control when the view loads. The caller must set XmlContents and
 * StyleSheetType before loading, because XmlSvc.RenderCcda turns them into markup that is passed
 * to NavigateToString. Any exception is shown in a message box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using sydeLor.Service;

namespace sydeLor.Views
{
    /// <summary>
    /// View to render source data based on selected Xml contents and StyleSheet type.
    /// </summary>
    public partial class ViewCcda
    {
        public string XmlContents { get; set; }
        public string StyleSheetType { get; set; }

        public ViewCcda()
        {
            InitializeComponent();
        }

        private void ViewCcda_Load(object sender, RoutedEventArgs e)
        {
            try
            {
                // A character in the rendered output is replaced with a space before it is
                // displayed.
                Webctl.NavigateToString(XmlSvc.RenderCcda(XmlContents, StyleSheetType).Replace("�", " "));
            }
            catch (Exception ex)
            {
                MessageBox.Show((ex.InnerException ?? ex).ToString());
            }
        }

        /// <summary>
        /// Closes the window that hosts this view, if there is one.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Window win = Window.GetWindow(this);
            if (win != null)
                win.Close();
        }
    }
}
