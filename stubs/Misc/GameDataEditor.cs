// Stand-in for the namespace GameDataEditor: the game imports it but uses none of its names. The namespace
// only exists through this placeholder type.
namespace GameDataEditor
{
    internal static class NamespacePlaceholder
    {
    }
}
