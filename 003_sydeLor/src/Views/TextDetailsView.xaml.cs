/*
 * A read-only text window with a View XML button that opens a second copy of itself for the XML;
 * the button is hidden whenever no XML is given.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace sydeLor.Views
{
    /// <summary>
    /// Interaction logic for TextDetailsView.xaml
    /// </summary>
    public partial class TextDetailsView : Window
    {
        string _xmlDocument;

        public TextDetailsView(string detailText, string xmlDocument)
        {
            InitializeComponent();
            txtDetails.Text = detailText;
            this._xmlDocument = xmlDocument;

            if (String.IsNullOrEmpty(xmlDocument))
                btnOpenXml.Visibility = Visibility.Collapsed;
        }

        private void btnOpenXml_Click(object sender, RoutedEventArgs e)
        {
            // Passing null as the XML hides the child window's own View XML button, so it cannot
            // open further copies.
            var view = new TextDetailsView(_xmlDocument, null);
            view.Owner = this;
            view.Title = "Clinical Document XML";
            view.Show();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
