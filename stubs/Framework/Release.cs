// Stand-in for the host's release of the COM objects a part held (MSC.VC.Common.VCInit.ReleaseAll):
// the context objects here are managed objects the host keeps, so there is nothing to release.
namespace MSC.VC.Common
{
    public static partial class VCInit
    {
        public static void ReleaseAll()
        {
        }
    }
}
