// Stand-in placeholders: namespaces of the shared BEH libraries and their older names that the
// suicide forms part imports and uses nothing from. A namespace exists for an importing assembly
// only when it holds a type.
namespace GalvoZa.BEH.DataAccess
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace GalvoZa.BEH.Functions
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace GalvoZa.ClinicalLib
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace ListViewSorter
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace IHS_BEH_MRU_FUNCTIONS
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace IHS_BEH_MDAO_FORMS
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace SuicideReportDowntime
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace SPT
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace SPTVB
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace DAO
{
    internal static class NamespacePlaceholder
    {
    }
}
