using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Whoever or whatever deals an attack: it is told before its attack hits and can handle the
    /// damage it deals.
    /// </summary>
    public interface IAttacker
    {
        GameObject Entity { get; }

        string GetAttackerId { get; }

        AttackerType GetAttackerType { get; }

        Transform GetTransform();

        void OnPreAttackHit(PreAttackHitInfo preAttackHitInfo);

        void HandleAttack(IAttackDamage damage);
    }
}
