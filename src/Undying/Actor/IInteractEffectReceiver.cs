namespace Undying.Actor
{
    public interface IInteractEffectReceiver
    {
    }
}
