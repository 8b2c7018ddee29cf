namespace Undying
{
    /// <summary>
    /// Difficulty presets; a world's preset id is the number of its preset. The choose page and
    /// the main menu number the three presets 1 to 3, and a custom setting is saved as 5. Several
    /// names stand for the same preset; a value prints as the name declared first for it (the end
    /// screen's term UI/NewGame/DifficultyLevel/Professional), so the order matters.
    /// </summary>
    public enum DifficultyType
    {
        Easy = 1,
        Normal = 2,
        Hard = 3,
        Professional = 4,
        ExtremelyDifficult = Professional,
        Extremely_difficult = Professional,
        Custom = 5,
        Endless = Custom,
        Exterme = Custom,
        Survive,
        Story,
    }
}
