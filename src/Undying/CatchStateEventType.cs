/*
 * Catch state event types, with one value, ElbowBackDynamic, numbered 0.
 */
namespace Undying
{
    public enum CatchStateEventType
    {
        ElbowBackDynamic
    }
}
