/*
 * Tracks whether the game is in battle through the shared inBattle BoolVariable. A "BeAttack"
 * event, or the main or partner player being in danger during the every-sixty-tick update, sets
 * the flag and restarts a stopwatch. Once that stopwatch passes exitBattleTime while nobody is in
 * danger, the flag drops back to false. Each change of the flag fires an "EnterBattle" or
 * "ExitBattle" event and zeroes the hit counters of every IncreaseAttackPowerWhenBeHitBuff, which
 * are raised whenever a player is hit. OnLoad registers the event handlers and points
 * GameStateService.CheckInBattleImpl at this system; OnUnload removes both handlers.
 */
using System.Diagnostics;
using SF;
using UnityAtoms.BaseAtoms;
using UnityEngine;

using Undying.GameSystem;
using Undying.Service;
using Undying.World;
using Undying.GameCharacter.Player;
using Undying.GameCharacter.Buff;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/BattleStateSystem")]
    public class BattleStateSystem : GameSystemBase
    {
        [SerializeField] private BoolVariable inBattle;
        [SerializeField] private FloatReference exitBattleTime;
        /// <summary>
        /// Time since the last battle activity; created in OnEnable because OnUnload and
        /// OnStartRunning use it directly.
        /// </summary>
        private Stopwatch _exitBattleStateTimer;

        private void OnEnable()
        {
            _exitBattleStateTimer = new Stopwatch();
        }

        protected override void OnLoad()
        {
            EventService.Register("BeAttack", OnAnyOneBeAttack);
            inBattle.Changed.Register(OnBattleStateChanged);

            // Lets other code ask for the battle state through GameStateService without holding
            // the BoolVariable.
            GameStateService.CheckInBattleImpl = CheckInBattle;
        }

        protected override void OnUnload()
        {
            EventService.UnRegister("BeAttack", OnAnyOneBeAttack);
            inBattle.Changed.Unregister(OnBattleStateChanged);
            _exitBattleStateTimer.Stop();
        }

        protected override void OnStartRunning()
        {
            // Each run starts out of battle, with the exit stopwatch counting from zero.
            inBattle.Value = false;
            _exitBattleStateTimer.Restart();
        }

        /// <summary>
        /// The main player is checked first, then the partner; either being in danger keeps the
        /// battle going and skips the exit check. The property pattern is false for a null player.
        /// </summary>
        protected override void OnUpdatePerSixtyTick()
        {
            var mainPlayer = CharacterService.GetMainPlayer();
            if (mainPlayer is { InDanger: true })
            {
                EnterBattleOrResetExitTimer();
                return;
            }

            var partner = CharacterService.GetPartnerPlayer();
            if (partner is { InDanger: true })
            {
                EnterBattleOrResetExitTimer();
                return;
            }

            // Out of battle there is nothing to count down.
            if (!inBattle)
            {
                return;
            }
            // Example: with exitBattleTime 5, the flag drops at the first sixty-tick check after
            // five seconds without a hit or danger, so the exit can come slightly later than five
            // seconds.
            if (_exitBattleStateTimer.Elapsed.TotalSeconds > exitBattleTime)
            {
                ExitBattle();
            }
        }


        private bool CheckInBattle()
        {
            return inBattle.Value;
        }
        private void OnAnyOneBeAttack(object[] args)
        {
            // The event must carry at least two arguments, because args[1] is indexed; a first
            // argument that is not a GameObject becomes null here.
            var target = args[0] as GameObject;
            var _ = args[1];
            // An attack on anyone enters or extends the battle; only hits on objects with an
            // IPlayer component raise the buff counters.
            EnterBattleOrResetExitTimer();

            if (target != null)
            {
                if (target.TryGetComponent<IPlayer>(out var _))  // mainPlayer, partnerPlayer
                {
                    AddHitCounter();
                }
            }
        }

        private static void AddHitCounter()
        {
            // Buffs are read from the anling of GameWorldBase.Instance, so only that object's
            // buffs count hits.
            var allBuffs = GameWorldBase.Instance.anling.Buffs;
            foreach (var buff in allBuffs)
            {
                if (buff is IncreaseAttackPowerWhenBeHitBuff wenBeHitBuff)
                {
                    // One increment per hit. The per-hit percentage is read from the symptom
                    // config of the buff's source and shown together with that source's level.
                    wenBeHitBuff.BeHitCount += 1;
                    var symptomType = wenBeHitBuff.BuffSource;
                    var increasePercentage =
                        AnlingService.GetSymptomConfigFloat(symptomType, "每次被攻击提升的攻击力百分比");
                    var symptomLevel = AnlingService.GetBuffSourceLevel(wenBeHitBuff);
                    AnlingService.ShowIncreaseAttackPowerPercentInform(symptomType, symptomLevel, increasePercentage);
                }
            }
        }

        private void EnterBattleOrResetExitTimer()
        {
            // Only the first activity of a battle flips the flag; later activity just restarts the
            // stopwatch.
            if (!inBattle.Value)
            {
                // 进入战斗状态
                inBattle.Value = true;
            }
            _exitBattleStateTimer.Restart();
        }
        /// <summary>
        /// Counters are zeroed on both entering and leaving battle, so hit stacks never carry from
        /// one battle into the next.
        /// </summary>
        private void OnBattleStateChanged(bool newValue)
        {
            if (newValue)
            {
                EventService.Trigger("EnterBattle");
            }
            else
            {
                EventService.Trigger("ExitBattle");
            }

            ResetBuff();
        }
        private void ExitBattle()
        {
            inBattle.Value = false;
        }
        private void ResetBuff()
        {
            var allBuffs = GameWorldBase.Instance.anling.Buffs;
            foreach (var buff in allBuffs)
            {
                if (buff is IncreaseAttackPowerWhenBeHitBuff wenBeHitBuff)
                {
                    wenBeHitBuff.BeHitCount = 0;
                }
            }
        }
    }
}
