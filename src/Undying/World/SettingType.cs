namespace Undying.World
{
    /// <summary>
    /// The world settings chosen for a new game.
    /// </summary>
    public enum SettingType
    {
        Information,
        RandomCodySKillStartOnNewGame,
        DayTime,
        ResourceRegrowthSpeed,
        FoodDropSpeed,
        WaterDropSpeed,
        SymptomsDuration,
        StackCount,
        Endurance,
        FoodCorruptionSpeed,
        DamageTakenPercent,
        EnemyUpgradeSpeed,
        EnemyRespawnSpeed,
        EnemyToughness,
        CodyStartSkillCount,
    }
}
