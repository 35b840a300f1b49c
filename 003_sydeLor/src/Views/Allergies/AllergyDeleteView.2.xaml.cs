/*
 * Confirmation control for removing an allergy. It shows the causative agent on load. On OK, it
 * turns the checked radio button into a one-letter reason code, keeps any free text and sets
 * Proceed true. Cancel clears both and sets Proceed false.
 */
namespace sydeLor.Views.Allergies
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class AllergyDeleteView : UserControl
    {
        private string CausativeAgent { get; set; }
        private string OtherText { get; set; }
        private string EnteredInErrorType { get; set; }
        private bool Proceed { get; set; }

        /// <summary>
        /// Initializes a new instance of the AllergyDeleteView class.
        /// </summary>
        public AllergyDeleteView()
        {
            InitializeComponent();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Proceed = false;
            OtherText = "";
            EnteredInErrorType = "";
            CloseWindow();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            OtherText = "";
            EnteredInErrorType = "";
            // Other sets code O and copies the free text; Duplicate or EnteredInError then
            // overrides the code but leaves OtherText as set. If only Other is checked, the result
            // is O plus TxtOther's text; if none is checked, the code is empty and Proceed is
            // still true.
            if (Other.IsChecked.GetValueOrDefault())
            {
                EnteredInErrorType = "O";
                OtherText = TxtOther.Text;
            }
            if (Duplicate.IsChecked.GetValueOrDefault())
                EnteredInErrorType = "D";
            else if (EnteredInError.IsChecked.GetValueOrDefault())
                EnteredInErrorType = "E";
            Proceed = true;
            CloseWindow();
        }

        private void CloseWindow()
        {
            Window parentWindow = Window.GetWindow(this);
            if (parentWindow != null) parentWindow.Close();
        }

        private void AllergyDelete_Loaded(object sender, RoutedEventArgs e)
        {
            TxtCausativeAgent.Text = CausativeAgent;
        }
    }
}
