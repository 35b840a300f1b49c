/*
 * Code-behind for the symptom translation picker dialog; it only builds its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace sydeLor.Views.Allergies
{
    /// <summary>
    /// Interaction logic for SymptomTranslationPickerView
    /// </summary>
    public partial class SymptomTranslationPickerView : BaseDialogView
    {
        public SymptomTranslationPickerView()
        {
            InitializeComponent();
        }
    }
}
