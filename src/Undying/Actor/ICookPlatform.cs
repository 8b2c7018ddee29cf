namespace Undying.Actor
{
    public interface ICookPlatform
    {
    }
}
