/*
 * Asset defining the concealment buff. Its id is serialized with a default of ConcealmentBuff, so
 * an asset can rename it in the Inspector.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/ConcealmentBuffDefine")]
    public class ConcealmentBuffDefine: CharacterBuffDefine<ConcealmentBuff>
    {
        [SerializeField] private string buffId = "ConcealmentBuff";
        public override string GetBuffId()
        {
            return buffId;
        }

        public override CharacterBuffBase GetBuff()
        {
            // Only the duration is copied onto the buff.
            return new ConcealmentBuff()
            {
                remainTime = this.duration
            };
        }
    }
}
