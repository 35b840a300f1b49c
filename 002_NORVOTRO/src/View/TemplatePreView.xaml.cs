/*
 * Previews the text a template dialog will produce.
 */
using NORVOTRO.Base;

namespace NORVOTRO.View
{
    /// <summary>
    /// Interaction logic for TemplatePreView.xaml
    /// </summary>
    public partial class TemplatePreView : BaseDialogView
    {
        public TemplatePreView()
        {
            InitializeComponent();
        }
    }
}
