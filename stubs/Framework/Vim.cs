// Stand-in for the host's view manager (CIA_CSS.ICSS_Vim, the session's Vim): BringToFront shows
// the host tab (or window) that holds a part's control.
using System.Windows.Forms;

namespace CIA_CSS
{
    public interface ICSS_Vim
    {
        void BringToFront(object component);
    }

    public partial interface ICSS_Session
    {
        ICSS_Vim Vim { get; }
    }

    public partial class CSS_SessionClass
    {
        public ICSS_Vim Vim { get; } = new ViewManager();

        private class ViewManager : ICSS_Vim
        {
            public void BringToFront(object component)
            {
                for (var control = component as Control; control != null; control = control.Parent)
                {
                    if (control is TabPage page && page.Parent is TabControl tabs)
                        tabs.SelectedTab = page;
                    if (control is Form form)
                        form.Activate();
                }
            }
        }
    }
}
