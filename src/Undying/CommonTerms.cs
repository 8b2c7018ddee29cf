namespace Undying
{
    /// <summary>
    /// Text keys shared by many messages, looked up in the translation table.
    /// </summary>
    public static class CommonTerms
    {
        /// <summary>
        /// "{0} of {1} needed": a count and an item name.
        /// </summary>
        public const string NeedItem = "NeedItem";
    }
}
