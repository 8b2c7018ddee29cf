namespace Undying.Actor
{
    public interface ICraftPlatform
    {
    }
}
