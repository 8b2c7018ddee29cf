namespace Undying.Actor
{
    /// <summary>
    /// An interaction that sends effects (sound, particles) at points of its animation.
    /// </summary>
    public interface IInteractEffectSender
    {
        void InteractEffectSend(int type);
    }
}
