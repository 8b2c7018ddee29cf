namespace Undying
{
    /// <summary>
    /// Ids of the characters that receive items from the player in trades.
    /// </summary>
    public static class ItemReceiverIdDefine
    {
        public const string NPC_Male_Seth_T3 = "NPC_Male_Seth_T3";
        public const string NPC_Male_Otis = "NPC_Male_Otis";
    }
}
