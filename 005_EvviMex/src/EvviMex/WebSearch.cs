/*
 * Dialog that lists reference sites in a combo box and opens the chosen site's URL with the
 * escaped search text appended. Sites are loaded on activation in array order, so the combo's
 * selected index is also the index into Sites.
 */
using System;
using System.Windows.Forms;

using System.Runtime.InteropServices;

namespace EvviMex
{
    [ComVisible(false)]
    public partial class WebSearch : Form
    {
        public struct TSite
        {
            public string Name;
            public int IEN;
            public string URL;
            public bool IsDefault;
        }

        /// <summary>
        /// Set only by the two-argument constructor, and LoadSites iterates it.
        /// </summary>
        private TSite[] Sites;

        public string DefaultSite { get; set; }

        public WebSearch()
        {
            InitializeComponent();   
        }

        public WebSearch(TSite[] sites, string sSearchString)
        {
            InitializeComponent();
            Sites = sites;
            txtSearch.Text = sSearchString;
        }

        private void WebSearch_Activated(object sender, EventArgs e)
        {
            LoadSites();
        }

        private void LoadSites()
        {
            // Activated fires each time the form gains focus, and this check keeps the list from
            // being loaded more than once.
            if (cboSite.Items.Count > 0)
            {
                return;
            }

            string retval = "";
            foreach (TSite ts in Sites)
            {
                // If several sites are marked default, the last one is selected.
                if (ts.IsDefault == true)
                {
                    retval = ts.Name;
                }
                cboSite.Items.Add(ts.Name);
            }
            cboSite.SelectedItem = retval;
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            if (cboSite.SelectedIndex < 0)
            {
                return;
            }

            // Process.Start hands the finished address to the shell to open.
            System.Diagnostics.Process.Start(this.Sites[cboSite.SelectedIndex].URL + Uri.EscapeDataString(this.txtSearch.Text));
        }
    }
}
