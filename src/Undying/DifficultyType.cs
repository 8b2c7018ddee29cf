namespace Undying
{
    /// <summary>
    /// Difficulty presets; a world's preset id is the number of its preset. Several names stand
    /// for the same preset.
    /// </summary>
    public enum DifficultyType
    {
        Easy = 0,
        Normal = 1,
        Hard = 2,
        ExtremelyDifficult = 3,
        Extremely_difficult = ExtremelyDifficult,
        Exterme = ExtremelyDifficult,
        Professional = ExtremelyDifficult,
        Custom = 4,
        Endless = Custom,
        Survive,
        Story,
    }
}
