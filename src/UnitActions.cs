namespace Derelicts
{
    public abstract class UnitAction
    {
        // Who used this action
        public CombatUnit unit;
    }

    public class PlayCardAction : UnitAction
    {
        // Which card is used, if this is a card action
        public int cardIndex;
        public Card card;
        public bool recycle;
    }

    public class RestAction : UnitAction
    {
    }

    public class RetreatAction : UnitAction
    {
    }
}
