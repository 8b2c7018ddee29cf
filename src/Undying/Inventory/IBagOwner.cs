namespace Undying.Inventory
{
    /// <summary>
    /// Marks whoever a bag belongs to.
    /// </summary>
    public interface IBagOwner
    {
    }
}
