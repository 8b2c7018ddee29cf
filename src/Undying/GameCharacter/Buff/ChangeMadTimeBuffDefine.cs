/*
 * Asset defining the ChangeMadTime buff. It returns a fixed id and builds each buff with
 * remainTime set from the asset's duration.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/ChangeMadTimeBuffDefine")]
    public class ChangeMadTimeBuffDefine: CharacterBuffDefine<ChangeMadTimeBuff>
    {
        public override string GetBuffId()
        {
            return "ChangeMadTime";
        }

        public override CharacterBuffBase GetBuff()
        {
            // Other fields keep the buff type's defaults.
            return new ChangeMadTimeBuff()
            {
                remainTime = this.duration
            };
        }
    }
}
