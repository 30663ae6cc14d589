/*
 * Anything that takes an attack's result and exposes a damage callback and a dead flag.
 */
namespace Derelicts
{
    public interface IDamageable
    {
        void ProcessAttackResult(Attack attack, AttackResult result, string prefix = "");
        DamageReceivedDelegate OnDamageReceived { get; set; }
        bool IsDead { get; }
    }
}
