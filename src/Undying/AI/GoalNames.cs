namespace Undying.AI
{
    /// <summary>
    /// The keys of the partners' goals.
    /// </summary>
    public static class GoalNames
    {
        public const string Attack = "Attack";
        public const string Execution = "Execution";
        public const string Hunt = "Hunt";
        public const string CareCody = "CareCody";
        public const string ResponseCare = "ResponseCare";
    }
}
