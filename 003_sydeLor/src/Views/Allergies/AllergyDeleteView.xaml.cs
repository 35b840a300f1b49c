/*
 * Dialog asking why an allergy is being deleted. OK turns the checked radio button into a
 * one-letter reason code, "D" for duplicate, "E" for entered in error or "O" for other with the
 * typed text, sets Proceed and closes the hosting window. Cancel clears the reason and text and
 * leaves Proceed false.
 */
using System.Windows;
using System.Windows.Controls;

namespace sydeLor.Views.Allergies
{
    /// <summary>
    /// Interaction logic for AllergyDeleteView.xaml
    /// </summary>
    public partial class AllergyDeleteView
    {
        public AllergyDeleteView()
        {
            InitializeComponent();
        }

        string CausativeAgent { get; set; }
        string EnteredInErrorType { get; set; }
        string OtherText { get; set; }
        bool Proceed { get; set; }



        private void AllergyDelete_Loaded(object sender, RoutedEventArgs e)
        {
            TxtCausativeAgent.Text = CausativeAgent;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Proceed = false;
            OtherText = "";
            EnteredInErrorType = "";
            CloseWindow();
        }

        void CloseWindow()
        {
            var window = Window.GetWindow(this);
            if (window != null)
                window.Close();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Both are cleared first, so with no button checked OK still proceeds with an empty
            // reason.
            OtherText = "";
            EnteredInErrorType = "";
            if (Other.IsChecked == true)
            {
                EnteredInErrorType = "O";
                OtherText = TxtOther.Text;
            }
            // The three radio buttons share one parent, so WPF lets only one be checked and at
            // most one code applies.
            if (Duplicate.IsChecked == true)
                EnteredInErrorType = "D";
            else if (EnteredInError.IsChecked == true)
                EnteredInErrorType = "E";

            Proceed = true;
            CloseWindow();
        }
    }
}
