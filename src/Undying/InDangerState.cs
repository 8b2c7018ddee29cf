/*
 * Names five danger states, and Normal, with value zero, is the default.
 */
namespace Undying
{
    public enum InDangerState
    {
        Normal,
        Alert,
        Focused,
        Alert2,
        MissTarget
    }
}
