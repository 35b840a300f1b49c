/*
 * Marks a member used without a visible caller (reflection, binding).
 */
namespace sydeLor.Annotations
{
    using System;

    [AttributeUsage(AttributeTargets.All)]
    public sealed class UsedImplicitlyAttribute : Attribute
    {
    }
}
