/*
 * Interaction effect kinds; OnHit is 0, so an int 0 given to PlayInteractEffect plays the OnHit
 * effects.
 */
namespace Undying.Actor
{
    public enum InteractEffectType
    {
        OnHit
    }
}
