namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/ReduceMedicineEffectBuffDefine")]
    public class ReduceMedicineEffectBuffDefine: CharacterBuffDefine<ReduceMedicineEffectBuff>
    {
        public override string GetBuffId()
        {
            return "ReduceMedicineEffect";
        }

        /// <summary>
        /// Builds an instance with the full duration. The id is "ReduceMedicineEffect".
        /// </summary>
        public override CharacterBuffBase GetBuff()
        {
            return new ReduceMedicineEffectBuff()
            {
                remainTime = this.duration
            };
        }
    }
}
