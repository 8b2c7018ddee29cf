/*
 * Evaluate returns true only when the context is a MoveAndRotateToNextActionAnchorAction and one
 * of three checks passes. The first is a next action of Follow, HideBehindAnling or Investigate,
 * with the main player present and not sneaking, and forceHoldHands set. The second is an
 * Investigate next action during battle. The third is a partner player whose AllowMove is false.
 * Any other context, or no matching case, gives false.
 */
using Undying;
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.AI;


namespace Undying
{
    using SGoap;

    public class CodyFollowAbortEvaluator : UsableEvaluator
    {
        [SerializeField] private BoolReference forceHoldHands;

        public override bool Evaluate(IContext context)
        {
            // A failed cast gives null, so every context of another type skips all three checks
            // and falls through to false.
            var action = context as MoveAndRotateToNextActionAnchorAction;
            if (action is not null)
            {
                if ((action.NextAction is FollowAction)||(action.NextAction is HideBehindAnlingAction)||(action.NextAction is InvestigateAction))
                {
                    // 到了一定距离，如果玩家不在潜行中就进入FollowState
                    var player = CharacterService.GetMainPlayer();
                    if (player is not null)
                    {
                        if (!player.IsSneaking)
                        {
                            if (forceHoldHands.Value)
                            {
                                return true;
                            }
                        }
                    }
                }

                // 战斗中，如果有调查目标，直接进入调查状态
                if (GameStateService.InBattle)
                {
                    if (action.NextAction is InvestigateAction)
                    {
                        return true;
                    }
                }

                // 到了一定距离，暂时没有巡逻指令的，进入HoldHandState
                var partnerPlayer = CharacterService.GetPartnerPlayer();
                // This check does not depend on the next action, so a partner that may not move
                // gives true whatever action follows.
                if (partnerPlayer is not null)
                {
                    if (partnerPlayer.AllowMove is false)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
