namespace Undying.World
{
    /// <summary>
    /// A character the world saves (Anling or Cody), spawned into each level it enters.
    /// </summary>
    public interface IWorldCharacter
    {
    }
}
