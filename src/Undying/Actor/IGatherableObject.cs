namespace Undying.Actor
{
    public interface IGatherableObject
    {
    }
}
