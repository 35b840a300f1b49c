/*
 * Qualifier selection dialog whose code only loads its XAML and CategoryListBox.
 */
using System.Windows;
using System.Windows.Controls;

namespace sydeLor.Views.Problems
{
    public partial class QualifiersSelectionView : BaseDialogView
    {
        public QualifiersSelectionView()
        {
            this.InitializeComponent();
        }
    }
}
