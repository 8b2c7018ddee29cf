namespace Undying
{
    /// <summary>
    /// A trap or blast that deals an attack when triggered.
    /// </summary>
    public interface ITriggerAttack
    {
        void TriggerAttack(IAttackDamage attackDamage);
        void SetDamageMultiplier(float damageMultiplier);
    }
}
