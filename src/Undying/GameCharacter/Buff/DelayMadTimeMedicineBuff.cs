namespace Undying.GameCharacter.Buff
{
    /// <summary>
    /// A medicine that puts the next madness off by some hours while it lasts.
    /// </summary>
    [System.Serializable]
    public class DelayMadTimeMedicineBuff : CharacterBuffBase, IAutoRemoveBuff
    {
        public int delayHour;

        public override string GetBuffId() => nameof(DelayMadTimeMedicineBuff);
    }
}
