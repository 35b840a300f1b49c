/*
 * The dialog that takes a problem comment's narrative; its view model caps the length and returns the comment.
 */
using NORVOTRO.Base;

namespace NORVOTRO.View
{
    /// <summary>
    /// Interaction logic for CommentView.xaml
    /// </summary>
    public partial class CommentView : BaseDialogView
    {
        public CommentView()
        {
            InitializeComponent();
        }
    }
}
