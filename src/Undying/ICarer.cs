namespace Undying
{
    /// <summary>
    /// A character that takes care of another (comforts it, treats it).
    /// </summary>
    public interface ICarer
    {
    }
}
