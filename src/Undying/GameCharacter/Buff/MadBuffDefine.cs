/*
 * Asset defining the mad buff under the fixed id MadBuff. It creates each MadBuff with remainTime
 * set to the asset's duration.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/MadBuffDefine")]
    public class MadBuffDefine : CharacterBuffDefine<MadBuff>
    {
        public override string GetBuffId()
        {
            return "MadBuff";
        }
        
        public override CharacterBuffBase GetBuff()
        {
            return new MadBuff()
            {
                remainTime = this.duration
            };
        }
    }
}
