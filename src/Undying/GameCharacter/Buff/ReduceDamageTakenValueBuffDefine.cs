/*
 * Asset that only supplies the id ReduceDamageTakenValue. Building the buff is left to the
 * inherited GetBuff.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/ReduceDamageTakenValueBuffDefine")]
    public class ReduceDamageTakenValueBuffDefine: CharacterBuffDefine<ReduceDamageTakenValueBuff>
    {
        public override string GetBuffId()
        {
            return "ReduceDamageTakenValue";
        }
    }
}
