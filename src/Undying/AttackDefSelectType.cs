/*
 * Three attack definition select modes: Sequence is 0, Weight is 1 and Interval is 2.
 */
namespace Undying
{
    public enum AttackDefSelectType
    {
        Sequence,
        Weight,
        Interval
    }
}
