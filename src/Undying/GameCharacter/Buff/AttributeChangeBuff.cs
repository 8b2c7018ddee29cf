namespace Undying.GameCharacter.Buff
{
    #region 属性变更
    [System.Serializable]
    public class AttributeChangeBuff : CharacterBuffBase
    {
        public string buffId;

        /// <summary>
        /// The buff ends once remainTime reaches zero or less.
        /// </summary>
        public override bool IsReachEnd()
        {
            return remainTime <= 0;
        }

        /// <summary>
        /// The id is taken from the buffId field.
        /// </summary>
        public override string GetBuffId()
        {
            return buffId;
        }
    }
    #endregion
}
