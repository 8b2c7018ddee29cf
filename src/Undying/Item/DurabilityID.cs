namespace Undying.Item
{
    /// <summary>
    /// Keys of the mutable properties that add to an item's max endurance.
    /// </summary>
    public static class DurabilityID
    {
        public const string AdditionalMaxEnduranceFromDurable = "AdditionalMaxEnduranceFromDurable";
        public const string MaxEnduranceFromReinforce = "AdditionalMaxEnduranceFromReinforce";
        public const string MaxEnduranceFromDelegatedTask = "AdditionalMaxEnduranceFromDelegatedTask";
    }
}
