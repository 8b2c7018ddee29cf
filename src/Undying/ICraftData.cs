namespace Undying
{
    public interface ICraftData
    {
    }
}
