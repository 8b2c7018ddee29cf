namespace Undying
{
    /// <summary>
    /// Something the poison fog can poison.
    /// </summary>
    public interface IPoisonable : IExistable
    {
        void SetPoisoned(bool value);
        bool Poisoned { get; }
    }
}
