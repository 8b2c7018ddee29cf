/*
 * Extends the hand-holding state to drain health from the partner controller each time
 * hand-holding begins. It only does this while the main player is an IMainPlayerAnling.
 */
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.HFSM;
using Undying.Service;
using UnityEngine;
using UnityEngine.AI;

namespace Undying
{
    public class CodyHoldHandsState : HoldHandState
    {
        [SerializeField]
        private ObstacleAvoidanceAgent _obstacleAvoidAgent;

        /// <summary>
        /// Taken from the player object in Start, so it is null until Start has run.
        /// </summary>
        private CodyPartnerController _cody;

        protected override NavMeshAgent NativeAgent => _obstacleAvoidAgent.NativeAgent;

        protected override void Start()
        {
            base.Start();
            _cody = player.GetComponent<CodyPartnerController>();
        }

        protected override void OnStateEnter(StateBase<string> state)
        {
            base.OnStateEnter(state);

            if (CharacterService.GetMainPlayer() is IMainPlayerAnling)
            {
                // Scans every active buff and applies one reduction for each matching buff. Two
                // matching buffs therefore reduce health twice per entry.
                foreach (var b in AnlingService.GetBuffs(null))
                {
                    if (b.GetBuffId() == "HoldHandReduceCodyHealth")
                    {
                        var buffSource = b.BuffSource;
                        var level = AnlingService.GetBuffSourceLevel(b);
                        // The amount comes from the buff source's symptom config at the buff
                        // source's level.
                        var reduceHealth = AnlingService.GetSymptomLevelConfigFloat(buffSource, "每次牵手减少健康值", level);
                        // The amount is negated, so a config value of 5 lowers Health by 5.
                        _cody.AddAttributeValue("Health", -reduceHealth, AttributeChangeType.CharacterSkill, null);
                        AnlingService.ShowReduceCodyHealthInform(buffSource, level, reduceHealth);
                    }
                }
            }
        }
    }
}
