namespace Undying.GameCharacter.Buff
{
    /// <summary>
    /// Adds extra experience to each gain of one basic ability while it lasts.
    /// </summary>
    [System.Serializable]
    public class AdditionalExpBuff : CharacterBuffBase, IAutoRemoveBuff
    {
        public BasicAbilityType AbilityType;

        public int AdditionalExp;

        public override string GetBuffId() => nameof(AdditionalExpBuff);
    }
}
