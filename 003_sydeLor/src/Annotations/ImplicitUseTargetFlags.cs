/*
 * Implicit-use target flags; WithMembers combines Itself and Members, and Default equals Itself.
 */
namespace sydeLor.Annotations
{
    using System;

    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1,
        Members = 2,
        WithMembers = Itself | Members
    }
}
