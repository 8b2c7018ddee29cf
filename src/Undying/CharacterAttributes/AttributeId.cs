namespace Undying.CharacterAttributes
{
    /// <summary>
    /// Ids of the character attributes (the name of a member is the attribute id).
    /// </summary>
    public static class AttributeId
    {
        public const string Hp = "Hp";
        public const string Hunger = "Hunger";
        public const string Thirsty = "Thirsty";
        public const string Health = "Health";
    }
}
