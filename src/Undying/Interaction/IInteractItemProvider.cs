namespace Undying.Interaction
{
    /// <summary>
    /// An interaction that needs items: up to three item ids (or a group id) with their counts,
    /// how many the team has of each, and the endurance a tool loses.
    /// </summary>
    public interface IInteractItemProvider
    {
        InteractItemProvideType Type { get; }
        bool IsGroup { get; }
        string NeedItemId { get; }
        string NeedItemId2 { get; }
        string NeedItemId3 { get; }
        int NeedCount { get; }
        int NeedCount2 { get; }
        int NeedCount3 { get; }
        int[] HaveCount { get; }
        float EnduranceCost { get; }
    }
}
