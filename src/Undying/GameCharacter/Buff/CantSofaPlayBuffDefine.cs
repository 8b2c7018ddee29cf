/*
 * Asset that hands out CantSofaPlayBuff instances under the fixed id CantSofaPlayBuff, each
 * lasting the asset's configured duration.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/CantSofaPlayBuffDefine")]
    public class CantSofaPlayBuffDefine: CharacterBuffDefine<CantSofaPlayBuff>
    {
        public override string GetBuffId()
        {
            return "CantSofaPlayBuff";
        }

        public override CharacterBuffBase GetBuff()
        {
            // A new buff is made per call, so each grant keeps its own remainTime.
            return new CantSofaPlayBuff()
            {
                remainTime = this.duration
            };
        }
    }
}
