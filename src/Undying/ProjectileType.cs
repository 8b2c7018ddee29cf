/*
 * Names the two projectile kinds that other code picks between.
 */
namespace Undying
{
    public enum ProjectileType
    {
        PukeProjectile,
        CountDownBomb
    }
}
