/*
 * Asset defining the ReduceAffectionEventOption buff with a fixed id.
 */
namespace Undying.GameCharacter.Buff
{
    using UnityEngine;
    using Undying;

    [CreateAssetMenu(menuName = "Undying/Character/Buff/ReduceTalkAffectionRecoverBuffDefine")]
    public class ReduceAffectionEventOptionBuffDefine: CharacterBuffDefine<ReduceAffectionEventOptionBuff>
    {
        public override string GetBuffId()
        {
            return  "ReduceAffectionEventOption";
        }

        public override CharacterBuffBase GetBuff()
        {
            // Built by the parameterless constructor alone; no fields are set from the asset.
            return new ReduceAffectionEventOptionBuff();
        }
    }
}
