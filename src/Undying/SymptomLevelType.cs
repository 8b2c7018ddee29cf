namespace Undying
{
    public enum SymptomLevelType
    {
        Mild,
        Moderate,
        DeedReaper,
        Severe,
        A,
        SLIGHT,
        NORMAL,
        SEVERE,
        Middle,
        Level1,
        High,
        S,
        Normal,
        Slight,
        UIGlobal,
        Level2,
        Low,
        Third,
        LEVEL_1,
        LEVEL_2,
        LEVEL_3
    }
}
