/*
 * Enumerates an enemy's conditions, such as stunned, downed, asleep or confused.
 */
namespace Undying
{
    public enum EnemyState
    {
        Normal,
        Stun,
        Down,
        ground_idle,
        Sleep,
        Confusion,
        Awaken
    }
}
