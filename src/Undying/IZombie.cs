namespace Undying
{
    /// <summary>
    /// A zombie.
    /// </summary>
    public interface IZombie
    {
        bool Dead { get; }
    }
}
