namespace Undying
{
    /// <summary>
    /// The kind of interaction Cody learns from studying a target.
    /// </summary>
    public enum InteractCategory
    {
        None,
        Arrange,
        InspectContent,
        Destroy,
        Gossip,
        SkillExperience,
        InterventionalSkill,
        Craft,
        Combat,
        Survival
    }
}
