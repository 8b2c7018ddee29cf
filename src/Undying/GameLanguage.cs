namespace Undying
{
    /// <summary>
    /// The game's text and voice languages (stored by number in the player's settings); several
    /// names stand for the same language.
    /// </summary>
    public enum GameLanguage
    {
        Chinese = 0,
        SimpleChinese = Chinese,
        SimplifiedChinese = Chinese,
        ChineseSimplified = Chinese,
        SIM_CN = Chinese,
        CHS = Chinese,
        Chinese_TW = 1,
        TradechineseTW = Chinese_TW,
        ChineseTraditional = Chinese_TW,
        TraditionalChinese = Chinese_TW,
        English = 2,
        EN = English,
        Japanese = 3,
        jp = Japanese,
        Korean,
        French,
        German,
        Spanish,
        Italian,
        Portuguese,
        Russian,
        Turkish,
        Spanish_US,
        Portuguese_BR,
        TradechineseHK,
        /// <summary>Every language, as a filter.</summary>
        All,
    }
}
