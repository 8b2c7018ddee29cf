namespace Undying.Actor
{
    public interface IDisassemblePlatform
    {
    }
}
