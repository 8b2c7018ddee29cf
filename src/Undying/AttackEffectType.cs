/*
 * Sixteen attack effect kinds with no explicit values, numbered 0 to 15 in the order they are
 * declared.
 */
namespace Undying
{
    public enum AttackEffectType
    {
        OnlyDirection,
        HitWood,
        Normal,
        BLUNT,
        Projectile,
        Blood,
        Gun,
        SlingShot,
        HitBullet,
        KNIFE,
        Melee,
        Bullet,
        DirectHit,
        ShotDown,
        Shoot,
        Collision
    }
}
