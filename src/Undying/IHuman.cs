namespace Undying
{
    /// <summary>
    /// A human (not a zombie) character.
    /// </summary>
    public interface IHuman
    {
    }
}
