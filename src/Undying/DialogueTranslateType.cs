namespace Undying
{
    /// <summary>
    /// Whether a dialogue text is a term to look up or a ready translation.
    /// </summary>
    public enum DialogueTranslateType
    {
        Term,
        Translation,
    }
}
