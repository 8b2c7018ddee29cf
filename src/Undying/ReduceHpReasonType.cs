namespace Undying
{
    /// <summary>
    /// Why a character lost health (kept for the game over screen).
    /// </summary>
    public enum ReduceHpReasonType
    {
        ThirstReduce,
        HungerReduce,
        StenchReduce,
        Hurt,
        Attack,
        Hunger,
        Thirsty,
        Hungry,
        Thirst,
        Monster,
    }
}
