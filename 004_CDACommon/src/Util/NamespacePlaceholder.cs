/*
 * The namespace CDACommon.Util, which the reconciliation part imports and uses nothing from. A
 * namespace exists for an importing assembly only when it holds a type.
 */
namespace CDACommon.Util
{
	internal static class NamespacePlaceholder
	{
	}
}
