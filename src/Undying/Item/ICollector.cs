namespace Undying.Item
{
    public interface ICollector
    {
    }
}
