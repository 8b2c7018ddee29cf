namespace Undying
{
    /// <summary>
    /// One craft recipe: its output, up to four materials with their counts, the platforms that
    /// make it and how it is made.
    /// </summary>
    public interface ICraftData
    {
        string CraftId { get; }
        string Name { get; }
        string Description { get; }
        (string, int) TargetItem { get; }
        string Mat1 { get; }
        int Mat1Num { get; }
        string Mat2 { get; }
        int Mat2Num { get; }
        string Mat3 { get; }
        int Mat3Num { get; }
        string Mat4 { get; }
        int Mat4Num { get; }
        string[] Platforms { get; }
        bool Cooperate { get; }
        bool ForceNeedPower { get; }
        bool IgnoreCodyAbility { get; }
        float TimeConsumeMin { get; }
        float PowerCost { get; }
        bool TargetItemContains(string itemId);
    }
}
