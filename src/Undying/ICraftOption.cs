namespace Undying
{
    public interface ICraftOption
    {
    }
}
