/*
 * Healing effect kinds; None comes first, so an unset field holds None.
 */
namespace Undying.GameCharacter
{
    public enum HealingEffectType
    {
        None,
        RemoveSymptomBuffAndAdditionEffectBuff,
        RemoveSymptomBuffAndSideEffectBuff,
        ProlongedDuration,
        PauseDecline
    }
}
