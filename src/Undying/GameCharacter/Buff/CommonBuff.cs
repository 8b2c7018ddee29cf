/*
 * Serializable auto-removing buff whose id is whatever buffId holds.
 */
namespace Undying.GameCharacter.Buff
{
    [System.Serializable]
    public class CommonBuff : CharacterBuffBase, IAutoRemoveBuff
    {
        public string buffId;

        public override string GetBuffId() => buffId;

    }
}
