/*
 * Healing target choice; None is zero, so unset fields read None.
 */
namespace Undying.GameCharacter
{
    public enum HealingTargetType
    {
        None,
        RandomTarget
    }
}
