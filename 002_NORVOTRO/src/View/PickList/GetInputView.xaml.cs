/*
 * The lookup dialog of the pick-list screens (managers, locations, clinics, providers, provider
 * classes). The list holds the rows read so far; scrolling to its end reads the next page.
 */
using System.Windows;
using System.Windows.Controls;
using NORVOTRO.Base;

namespace NORVOTRO.View.PickList
{
    /// <summary>
    /// Interaction logic for GetInputView.xaml
    /// </summary>
    public partial class GetInputView : BaseDialogView
    {
        private readonly PagedDataHandler.PagedDataHandlerListView _pagedDataHandler;

        public GetInputView(Window owner, PagedDataHandler.PagedDataHandlerListView pagedDataHandler)
        {
            InitializeComponent();
            Owner = owner;
            _pagedDataHandler = pagedDataHandler;
        }

        private void ItemsList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.VerticalChange > 0 && e.VerticalOffset + e.ViewportHeight >= e.ExtentHeight)
                _pagedDataHandler.LoadNextPage();
        }
    }
}
