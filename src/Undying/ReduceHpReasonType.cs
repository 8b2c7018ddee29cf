namespace Undying
{
    /// <summary>
    /// Why a character lost health (kept for the game over screen).
    /// </summary>
    public enum ReduceHpReasonType
    {
        ThirstReduce,
        Thirsty = ThirstReduce,
        Thirst = ThirstReduce,
        HungerReduce,
        Hunger = HungerReduce,
        Hungry = HungerReduce,
        StenchReduce,
        Hurt,
        Attack,
        Monster = Attack,
    }
}
