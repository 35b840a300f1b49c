namespace sydeLor.Views.Medications
{
    /// <summary>
    /// Interaction logic for DiscontinueView.xaml
    /// </summary>
    public partial class DiscontinueView
    {
        /// <summary>
        /// All layout is declared in DiscontinueView.xaml.
        /// </summary>
        public DiscontinueView()
        {
            InitializeComponent();
        }
    }
}
