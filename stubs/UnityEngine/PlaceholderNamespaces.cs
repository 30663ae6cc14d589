// Stand-in placeholders: the game's files import UnityEngine.AI, UnityEngine.Assertions and UnityEditor but
// use nothing from them; one empty type in each makes the namespace exist.
namespace UnityEngine.AI
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.Assertions
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEditor
{
    internal static class NamespacePlaceholder
    {
    }
}
