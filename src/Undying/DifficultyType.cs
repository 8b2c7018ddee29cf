namespace Undying
{
    /// <summary>
    /// Difficulty presets; a world's preset id is the number of its preset. The choose page and
    /// the main menu number the three presets 1 to 3, and a custom setting is saved as 5. Several
    /// names stand for the same preset.
    /// </summary>
    public enum DifficultyType
    {
        Easy = 1,
        Normal = 2,
        Hard = 3,
        ExtremelyDifficult = 4,
        Extremely_difficult = ExtremelyDifficult,
        Professional = ExtremelyDifficult,
        Custom = 5,
        Endless = Custom,
        Exterme = Custom,
        Survive,
        Story,
    }
}
