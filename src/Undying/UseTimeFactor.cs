/*
 * Two values: min and Default are 0, day and None 1.
 */
namespace Undying
{
    public enum UseTimeFactor
    {
        min,
        Default = min,
        day,
        None = day,
    }
}
