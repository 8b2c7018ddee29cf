/*
 * Asset defining the IncreaseDamageReceived buff. It creates a new buff with the asset's duration
 * on every GetBuff call and reports a fixed id.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/IncreaseDamageReceivedBuffDefine")]
    public class IncreaseDamageReceivedBuffDefine: CharacterBuffDefine<IncreaseDamageReceivedBuff>
    {
        public override CharacterBuffBase GetBuff()
        {
            return new IncreaseDamageReceivedBuff()
            {
                remainTime = this.duration
            };
        }

        public override string GetBuffId()
        {
            return "IncreaseDamageReceived";
        }
    }
}
