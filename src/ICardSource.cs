/*
 * Marks what a card can come from (a piece of equipment or a character ability); holders of a
 * Card.Source cast it back to the concrete type they handle.
 */
namespace Derelicts
{
    public interface ICardSource
    {
    }
}
