/*
 * Positive is zero, so an unset symptom effect reads Positive.
 */
namespace Undying.GameCharacter
{
    public enum SymptomEffectType
    {
        Positive,
        Negative
    }
}
