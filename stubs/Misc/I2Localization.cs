// Stand-in for the namespace I2.Loc: the game imports it but uses none of its names. The namespace
// only exists through this placeholder type.
namespace I2.Loc
{
    internal static class NamespacePlaceholder
    {
    }
}
