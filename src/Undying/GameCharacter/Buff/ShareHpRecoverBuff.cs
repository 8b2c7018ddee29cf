namespace Undying.GameCharacter.Buff
{
    /// <summary>
    /// Shares a fraction of the main player's HP recovery with the partner while it lasts.
    /// </summary>
    [System.Serializable]
    public class ShareHpRecoverBuff : CharacterBuffBase, IAutoRemoveBuff
    {
        public float Rate;

        public override string GetBuffId() => nameof(ShareHpRecoverBuff);
    }
}
