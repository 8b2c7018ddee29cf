namespace Undying.AI
{
    /// <summary>
    /// The names of the events an enemy raises to its running behaviour-tree tasks.
    /// </summary>
    public static class EnemyEvents
    {
        public const string hurt = "hurt";
        public const string enemy_stop = "enemy_stop";
        public const string lose = "lose";
        public const string zeroHurtLevelHurt = "zeroHurtLevelHurt";
    }
}
