namespace Undying.Actor
{
    public interface IPickable
    {
    }
}
