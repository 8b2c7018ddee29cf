namespace Undying
{
    public interface IStorageSpot
    {
    }
}
