namespace Undying.Actor
{
    /// <summary>
    /// A partner who can be called to gather from an object; false when the call is refused.
    /// </summary>
    public interface IPartnerGatherer
    {
        bool BeCallToGather(IGatherableObject gatherObject);
    }
}
