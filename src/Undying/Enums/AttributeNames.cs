namespace Undying.Enums
{
    /// <summary>
    /// Ids of the character attributes (the name of a member is the attribute id).
    /// </summary>
    public static class AttributeNames
    {
        public const string Hp = "Hp";
        public const string ZombieFlag = "ZombieFlag";
        public const string State = "State";
    }
}
