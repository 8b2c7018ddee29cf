namespace Undying
{
    /// <summary>
    /// One entry a crafting or planting screen offers: the recipe, its output, up to three
    /// materials and the level it needs.
    /// </summary>
    public interface ICraftOption
    {
        string RecipeId { get; }
        string GetTitle();
        string GetDescription();
        (string, int) TargetItem { get; }
        string Mat1 { get; }
        int Mat1Num { get; }
        string Mat2 { get; }
        int Mat2Num { get; }
        string Mat3 { get; }
        int Mat3Num { get; }
        int RequiredLevel { get; }
        bool OnlyOne { get; }
        bool ForceNeedPower { get; }
        UseTimeFactor TimeFactor { get; }
    }
}
