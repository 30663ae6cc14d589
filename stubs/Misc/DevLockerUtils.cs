// Stand-in for the namespace DevLocker.Utils: the game imports it but uses none of its names. The namespace
// only exists through this placeholder type.
namespace DevLocker.Utils
{
    internal static class NamespacePlaceholder
    {
    }
}
