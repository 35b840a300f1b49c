/*
 * Implicit-use kind flags; Default combines Access, Assign and fixed-signature instantiation
 * (value 7), leaving out the no-fixed-signature kind.
 */
namespace sydeLor.Annotations
{
    using System;

    [Flags]
    public enum ImplicitUseKindFlags
    {
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8
    }
}
