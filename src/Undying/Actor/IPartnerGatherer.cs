namespace Undying.Actor
{
    public interface IPartnerGatherer
    {
    }
}
