namespace Undying
{
    /// <summary>
    /// Text keys of the translation table that code looks up by name.
    /// </summary>
    public static class TextTerm
    {
        public const string QuestTerm_HurryToEvacuationPoint = "QuestTerm_HurryToEvacuationPoint";
    }
}
