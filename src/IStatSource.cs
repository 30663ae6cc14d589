/*
 * Marks a type as having a read-only Name string.
 */
namespace Derelicts
{
    public interface IStatSource
    {
        string Name { get; }
    }
}
