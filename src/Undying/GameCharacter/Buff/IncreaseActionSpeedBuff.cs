namespace Undying.GameCharacter.Buff
{
    /// <summary>
    /// Speeds up actions by a fraction (0.2 is 20 percent faster) while it lasts.
    /// </summary>
    [System.Serializable]
    public class IncreaseActionSpeedBuff : CharacterBuffBase, IAutoRemoveBuff
    {
        public float percent;

        public override string GetBuffId() => nameof(IncreaseActionSpeedBuff);
    }
}
