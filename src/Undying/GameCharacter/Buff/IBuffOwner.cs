namespace Undying.GameCharacter.Buff
{
    /// <summary>
    /// Something that buffs can be put on; the buff system ticks it while it still exists.
    /// </summary>
    public interface IBuffOwner : IExistable
    {
        bool TryGetBuff<T>(out IBuff buff);

        void AddBuff(IBuff buffInstance);
    }
}
