namespace Undying.Actor
{
    /// <summary>
    /// A piece of saved world state, kept by its level under its serialized id.
    /// </summary>
    public interface IActor
    {
        int GetActorId();

        byte[] GetSerializedId();
    }
}
