namespace Undying
{
    public interface IGasolineReceiver
    {
    }
}
