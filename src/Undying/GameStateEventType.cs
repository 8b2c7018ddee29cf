/*
 * Game state event kinds numbered from zero in declaration order; inserting one shifts the value
 * of every later member.
 */
namespace Undying
{
    public enum GameStateEventType
    {
        DETECTOR_CHANGEATK_DATA,
        ZombieGunAttack,
        ZombieMeleeAttack,
        ZombieMeleeAttackEnd,
        ZombieMeleeAtkMove,
        ZombieMeleeAttackStopMove,
        ZombieMeleeAtkPre,
        SetArmor,
        ResetArmor,
        ParticleEffect,
        ParticleEffectBind
    }
}
