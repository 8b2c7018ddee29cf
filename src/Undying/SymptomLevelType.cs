namespace Undying
{
    /// <summary>
    /// A symptom's level, stored and read by the first commit as the numbers 1 to 3 (level
    /// configs, durations, titles). Several names stand for each level.
    /// </summary>
    public enum SymptomLevelType
    {
        UIGlobal = 0,
        Mild = 1,
        Moderate = 2,
        Severe = 3,
        DeedReaper,
        A,
        S,
        Slight = Mild,
        SLIGHT = Mild,
        LEVEL_1 = Mild,
        Level1 = Mild,
        Low = Mild,
        Normal = Moderate,
        NORMAL = Moderate,
        Middle = Moderate,
        LEVEL_2 = Moderate,
        Level2 = Moderate,
        SEVERE = Severe,
        LEVEL_3 = Severe,
        High = Severe,
        Third = Severe
    }
}
