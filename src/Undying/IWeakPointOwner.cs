namespace Undying
{
    /// <summary>
    /// Something that may have a weak point to hit.
    /// </summary>
    public interface IWeakPointOwner
    {
        bool WithWeakPoint { get; }
    }
}
