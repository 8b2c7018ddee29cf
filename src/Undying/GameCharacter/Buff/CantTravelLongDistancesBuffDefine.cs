/*
 * Asset defining the CantTravelLongDistances buff. It has a fixed id and a factory that copies the
 * configured duration into each new buff's remainTime.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/CantTravelLongDistancesBuffDefine")]
    public class CantTravelLongDistancesBuffDefine: CharacterBuffDefine<CantTravelLongDistancesBuff>
    {
        public override CharacterBuffBase GetBuff()
        {
            // Returns a new instance on every call.
            return new CantTravelLongDistancesBuff()
            {
                remainTime = this.duration,
            };
        }

        public override string GetBuffId()
        {
            return "CantTravelLongDistances";
        }
    }
}
