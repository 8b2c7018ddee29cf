/*
 * Four UI selection states, numbered 0 to 3 in declared order.
 */
namespace Undying.UI
{
    public enum UISelectState
    {
        Material,
        Place,
        WaveLeftPart,
        WaveRightPart
    }
}
