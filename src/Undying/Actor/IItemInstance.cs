namespace Undying.Actor
{
    public interface IItemInstance
    {
    }
}
