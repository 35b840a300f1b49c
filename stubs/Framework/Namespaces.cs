// Stand-in placeholders: namespaces of the host framework that the parts import and use nothing
// from. A namespace exists for an importing assembly only when it holds a type.
namespace MSC.CIA
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace MSC.VC.Exceptions
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace vcAPIForms
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace vcCommon
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace MSC.VC.Model
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace MSC.VC.Common.Support
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace MSC.VC.Common.Scripting
{
    internal static class NamespacePlaceholder
    {
    }
}
