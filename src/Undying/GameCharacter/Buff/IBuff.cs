namespace Undying.GameCharacter.Buff
{
    /// <summary>
    /// A buff as its owner holds it: an id and where it came from.
    /// </summary>
    public interface IBuff
    {
        string GetBuffId();

        string BuffSource { get; set; }
    }
}
