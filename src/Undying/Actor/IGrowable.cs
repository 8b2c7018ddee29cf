namespace Undying.Actor
{
    /// <summary>
    /// An actor the grow system advances over game time.
    /// </summary>
    public interface IGrowable
    {
        uint LastGrowUpdateTimeStamp { get; set; }
        bool GrowWhenRaining { get; }
        void Grow(uint deltaTime, uint currentTime, bool raining, float growSpeedScale);
    }
}
