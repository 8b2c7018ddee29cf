/*
 * Evaluate checks its conditions in a fixed order and returns true at the first one that holds.
 * The order is enemy danger, forced hand-holding, partner command mode, and then whether the
 * follow, play, avoidance or shoot action is usable. The context argument is never read. The enemy
 * sensor and play action may be left unassigned, which skips their checks. The follow, avoidance
 * and shoot actions are used without a null check.
 */
using Undying;
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.AI;

namespace Undying
{
    using SGoap;

    public class CodyIdleAbortEvaluator : UsableEvaluator
    {
        [SerializeField] private EnemySensor enemySensor;
        [SerializeField] private BoolReference forceHoldHands;
        [SerializeField] private FollowAction followAction;
        [SerializeField] private PlayGameAction playGameAction;
        [SerializeField] private AvoidanceAction avoidanceAction;
        [SerializeField] private AIShootAction shootAction;

        public override bool Evaluate(IContext context)
        {
            // 气泡攻略对象时，需要暂停当前的行动
            if (enemySensor != null && enemySensor.InDanger)
            {
                return true;
            }

            if (forceHoldHands.Value)
            {
                return true;
            }

                var partnerPlayer = CharacterService.GetPartnerPlayer();
            // Without a partner player, false is returned before any of the action checks below
            // are reached.
            if (partnerPlayer is null)
            {
                return false;
            }

            // 气泡需要开始执行面向玩家摇尾巴指令
            if (partnerPlayer.CommandMode)
            {
                return true;
            }

            // 气泡需要开始寻找玩家
            if (followAction.IsUsable())
            {
                return true;
            }

            // 气泡需要开始游戏
            if (playGameAction != null && playGameAction.IsUsable())
            {
                return true;
            }

            // 发现潜在的陷阱时，开始回避
            if (avoidanceAction.IsUsable())
            {
                return true;
            }

            // 发现攻击目标时，射击
            if (shootAction.IsUsable())
            {
                return true;
            }

            return false;
        }
    }
}
