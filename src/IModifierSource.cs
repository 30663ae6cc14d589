/*
 * Marks a type as having a read-only Description string.
 */
namespace Derelicts
{
    public interface IModifierSource
    {
        string Description { get; }
    }
}
