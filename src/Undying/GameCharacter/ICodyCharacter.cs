namespace Undying.GameCharacter
{
    /// <summary>
    /// The saved character data of Cody.
    /// </summary>
    public interface ICodyCharacter
    {
    }
}
