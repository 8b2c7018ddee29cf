/*
 * Serializable buff with no data, identified by the fixed id ConcealmentBuff.
 */
namespace Undying.GameCharacter.Buff
{
    #region 隐蔽

    [System.Serializable]
    public class ConcealmentBuff : CharacterBuffBase
    {
        public override string GetBuffId()
        {
            return "ConcealmentBuff";
        }
    }
    #endregion
}
