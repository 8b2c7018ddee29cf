using Undying.Interaction;

namespace Undying.Actor
{
    /// <summary>
    /// A target that reacts to the effect an interaction sends it.
    /// </summary>
    public interface IInteractEffectReceiver
    {
        void InteractEffectReceive(InteractEffectType type);
    }
}
