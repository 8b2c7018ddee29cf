/*
 * Returns false for an attribute edge only when it targets the "Virus" attribute and the world's
 * anling character carries an AntiVirusBuff; every other edge returns true. The buff list is
 * scanned again on each Filter call.
 */
using Undying;
using Undying.GameCharacter.Buff;
using Undying.World;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Character/Attribute/AntiVirusAttributeEdgeFilter")]
    public class AntiVirusAttributeEdgeFilter : HitAttributeEdgeFilterBase
    {
        public override bool Filter(IAttributeEdge edge)
        {
            const string virusAttributeId = "Virus";
            if (edge.TargetAttributeId == virusAttributeId)
            {
                var hasBuff = CheckAnlingHasAntiVirusBuff();
                if (hasBuff)
                {
                    return false;
                }
            }

            return true;
        }

        private bool CheckAnlingHasAntiVirusBuff()
        {
            var anling = GameWorldBase.Instance.anling;
            foreach (var buff in anling.Buffs)
            {
                if (buff is AntiVirusBuff)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
