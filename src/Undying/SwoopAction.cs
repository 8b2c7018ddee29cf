/*
 * GOAP action in which the partner turns toward Cody's last attacker and plays a swoop animation,
 * at most once per battle. PostPerform sets the flag that IsUsable checks, and FixedUpdate clears
 * it whenever inBattle is false, so the next battle allows another swoop. Perform runs until the
 * animation stops.
 */
using System.Threading;
using SGoap;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying
{
    public class SwoopAction : AIBasicAction
    {
        [SerializeField] private AnimationPlayer swoopAnimationPlayer;
        [SerializeField] private BoolReference inBattle;

        private bool _hasDoInThisBattleFlag;
        
        private void FixedUpdate()
        {
            if (!inBattle)
            {
                _hasDoInThisBattleFlag = false;
            }
        }

        public override bool IsUsable()
        {
            if (_hasDoInThisBattleFlag)
            {
                return false;
            }
            var player = CharacterService.GetMainPlayer();
            // Only a main player that is IMainPlayerCody and does not need protection blocks the
            // action; any other main player falls through to the base check.
            if (player is IMainPlayerCody codyC && !codyC.NeedToBeProtected)
            {
                return false;
            }
            return base.IsUsable();
        }

        public override bool PrePerform()
        {
            // Can be null when Cody has no last attacker; the partner then swoops without turning.
            var target = GetProtectAttackTarget();
            var partner = (IPlayer)CharacterService.GetPartnerPlayer();
            if (target != null)
            {
                partner.RotateTo(target.transform.position);
            }
            swoopAnimationPlayer.Play(CancellationToken.None, partner);
            return base.PrePerform();
        }

        public override EActionStatus Perform()
        {
            if (!swoopAnimationPlayer.Playing)
            {
                return EActionStatus.Success;
            }

            return EActionStatus.Running;
        }

        public override bool PostPerform()
        {
            _hasDoInThisBattleFlag = true;
            return base.PostPerform();
        }

        /// <summary>
        /// Returns the attacker only while Cody needs protection; it reads GetCody, whereas
        /// IsUsable reads GetMainPlayer.
        /// </summary>
        private GameObject GetProtectAttackTarget()
        {
            var player = CharacterService.GetCody();
            if (player is IMainPlayerCody codyC && codyC.NeedToBeProtected)
            {
                if (((IPlayer)codyC).LastAttacker != null)
                {
                    return ((IPlayer)codyC).LastAttacker;
                }
            }
            return null;
        }
    }
}
