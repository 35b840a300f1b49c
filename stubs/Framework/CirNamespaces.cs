// Stand-in placeholders: host framework namespaces the reconciliation part (sydeLor) imports and
// uses nothing from. A namespace exists for an importing assembly only when it holds a type.
namespace VACS.Common
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace MSC.VC.Common.EHR
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace MSC.VC.Common.Messaging
{
    internal static class NamespacePlaceholder
    {
    }
}
