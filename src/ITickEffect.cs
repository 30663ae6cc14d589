/*
 * Describes a timed effect owned by a CombatUnit, with turns left, a free-tick flag, ticking, sign
 * checks and cancelling.
 */
namespace Derelicts
{
    public interface ITickEffect
    {
        CombatUnit Owner { get; set; }
        int TurnsLeft { get; set; }
        bool FreeTick { get; set; }
        bool Tick();
        bool IsPositive();
        bool IsNegative();
        void Cancel();
        string CardName { get; }
    }
}
