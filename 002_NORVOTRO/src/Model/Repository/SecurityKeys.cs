/*
 * The user's rights for a function as BGOUTL CHKSEC answers them (ProblemRepos.CheckSecurity):
 * provider, coder (CAC) or view-only user, whether the function key is held, and whether a
 * parameter disables the function for the user or the user's class.
 */
namespace NORVOTRO.Model.Repository
{
    public struct SecurityKeys
    {
        public bool IsProvider;
        public bool IsCAC;
        public bool IsViewOnly;
        public bool IsEnabled;
        public bool DisabledForUser;
        public bool DisabledForClass;
    }
}
