namespace Undying.Inventory
{
    public interface IBagOwner
    {
    }
}
