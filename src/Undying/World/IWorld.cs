namespace Undying.World
{
    /// <summary>
    /// A saved game world; GameWorldBase is the one the game keeps.
    /// </summary>
    public interface IWorld
    {
    }
}
