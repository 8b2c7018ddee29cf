namespace Undying.Actor
{
    public interface IGrowable
    {
    }
}
