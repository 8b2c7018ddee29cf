/*
 * Shows a movement-speed-recovered inform when a player loses the ReduceMovementSpeed buff,
 * matched by its id; per-tick updates and additions do nothing, and non-player owners get no
 * inform.
 */
using Undying.Service;
using UnityEngine;

namespace Undying.GameCharacter.Buff
{
    [CreateAssetMenu(menuName = nameof(Undying) + "/Character/Buff/Handler/" + nameof(ReduceMovementSpeedBuffHandler))]
    public class ReduceMovementSpeedBuffHandler : BuffHandlerBase
    {
        public override void BuffUpdate(IBuffOwner buffOwner, CharacterBuffBase buff, uint ticks)
        {
        }

        public override void OnRemoveBuff(IBuffOwner buffOwner, CharacterBuffBase buff)
        {
            if (buffOwner is PlayerCharacter && buff.GetBuffId() == "ReduceMovementSpeed")
            {
                UIService.ShowInform("BuffCauseAttributeChange_MoveSpeed_Recover");
            }
        }
    }
}
