namespace Undying.GameCharacter.Buff
{
    /// <summary>
    /// Passes a fraction of the damage the main player takes on to the partner while it lasts.
    /// </summary>
    [System.Serializable]
    public class ShareDamageBuff : CharacterBuffBase, IAutoRemoveBuff
    {
        public float Rate;

        public override string GetBuffId() => nameof(ShareDamageBuff);
    }
}
