/*
 * Locked is zero, so a skill state starts as Locked.
 */
namespace Undying.GameCharacter
{
    public enum SkillStateType
    {
        Locked,
        Unlocked
    }
}
