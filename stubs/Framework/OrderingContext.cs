// Stand-in for what the host tells the medication ordering of the reconciliation part: whether the
// user may sign orders (setting user.cansignorders=true) and the user's order role (setting
// user.orderrole, a number; 5 means conflicting order keys), the site's zip code (setting
// site.zipcode), and the host's text helpers StrToIntDef (one argument: 0 when not a number) and
// AppendText (text added on a line of its own) and EnforceRange (a number kept within bounds).
namespace CSS_User
{
    public partial interface ICSS_User
    {
        bool CanSignOrders { get; }
        int OrderRole { get; }
    }

    public partial class User
    {
        public bool CanSignOrders => StandIn.HostContext.Text("user.cansignorders") == "true";

        public int OrderRole => MSC.VC.Common.Utility.StrToIntDef(StandIn.HostContext.Text("user.orderrole"));
    }
}

namespace CSS_Site
{
    public partial interface ICSS_Site
    {
        string ZipCode { get; }
    }

    public partial class Site
    {
        public string ZipCode => StandIn.HostContext.Text("site.zipcode");
    }
}

namespace MSC.VC.Common
{
    public static partial class Utility
    {
        public static int StrToIntDef(string text) => StrToIntDef(text, 0);

        public static int EnforceRange(int value, int min, int max) => value.EnforceRange(min, max);

        /// <summary>Adds text to dest, on a new line when dest holds text already.</summary>
        public static void AppendText(ref string dest, string text)
        {
            dest = string.IsNullOrEmpty(dest) ? text : dest + "\r\n" + text;
        }
    }
}
