namespace Undying.Actor
{
    public interface ICraftInfoProvider
    {
    }
}
