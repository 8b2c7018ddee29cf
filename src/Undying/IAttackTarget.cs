/*
 * Attack targets give their object, position, head and foot transforms, a type, whether they can
 * be attacked and a hit endurance cost, and receive hits through OnDamage.
 */
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Something that attacks can hit.
    /// </summary>
    public interface IAttackTarget : IExistable
    {
        GameObject Entity { get; }
        Vector3 Position { get; }
        void OnDamage(IAttackDamage attackDamage);
        AttackTargetType AttackTargetType { get; }
        bool CanBeAttack { get; }
        Transform HeadTransform { get; }
        Transform FootTransform { get; }
        int HitCostEndurance { get; }
    }
}
