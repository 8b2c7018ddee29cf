namespace Undying
{
    /// <summary>
    /// One condition to unlock a skill: a counter that must reach a count.
    /// </summary>
    public interface ISkillCondition
    {
        string DescriptionTerm { get; }

        string CounterId { get; }

        int UnlockCount { get; }
    }
}
