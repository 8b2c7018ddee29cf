/*
 * Seventeen attacker kinds numbered 0 to 16 by order; ENEMY and Enemy are separate values, 2 and
 * 13.
 */
namespace Undying
{
    public enum AttackerType
    {
        Systemic,
        Monster,
        ENEMY,
        Zombie,
        NPC,
        Player,
        Unknown,
        Plant,
        Cody,
        Boss,
        Spider,
        Enemy_Threat,
        Environment,
        Enemy,
        Object,
        Robot,
        Normal
    }
}
