/*
 * Two item generation methods, valued 0 and 1 in declaration order.
 */
namespace Undying.Item
{
    public enum ItemGenerateMethod
    {
        ByWorker,
        KeepTagPool,
    }
}
