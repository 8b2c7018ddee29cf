/*
 * A boat's preparation state: Broken is 0, and Fix is 1.
 */
namespace Undying.Actor
{
    public enum BoatPrepareLevel
    {
        Broken,
        Fix,
    }
}
