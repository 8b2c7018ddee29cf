namespace Undying.GameCharacter.Buff
{
    /// <summary>
    /// A buff on a character, with the source that put it there and whether it has run out.
    /// </summary>
    public interface ICharacterBuff : IBuff
    {
        BuffSourceType BuffSourceType { get; set; }

        SerializableGuid BuffSourceUniqueId { get; set; }

        bool IsReachEnd();
    }
}
