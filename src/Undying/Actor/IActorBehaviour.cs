namespace Undying.Actor
{
    /// <summary>
    /// A scene object whose state is saved as an actor: the level loader binds it to the saved actor
    /// with its id, or to a new one.
    /// </summary>
    public interface IActorBehaviour
    {
        bool Bound { get; }

        int GetActorId();

        byte[] GetSerializedId();

        IActor GetNewActor();

        bool TryBind(IActor actor);
    }

    public interface IActorBehaviour<T> : IActorBehaviour where T : IActor
    {
        T Get_NewActor();

        void Bind(T actor);
    }
}
