namespace Undying.AI
{
    /// <summary>
    /// The animator parameter names the AI tasks set.
    /// </summary>
    public static class VariableProp
    {
        public const string mm_multiFactor = "mm_multiFactor";
        public const string mm_runAnimIndex = "mm_runAnimIndex";
    }
}
