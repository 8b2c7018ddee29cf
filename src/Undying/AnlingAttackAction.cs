/*
 * A GOAP action that makes Anling melee the target held by the agent's "Attack" goal instance.
 * IsUsable rejects the action while Cody is appeasing, when there is no target or it is already
 * destructed, while Anling is stunned, or during the cooldown. PrePerform restarts the cooldown,
 * plays the animation and opens the weapon's attack window; Perform runs until the animation
 * stops; PostPerform and OnFailed close the window. Damage is not dealt in Perform but in the
 * weapon's hit event handler. Bind must run before IsUsable or ActionAnchor, because target lookup
 * reads the bound agent.
 */
using System;
using System.Diagnostics;
using SGoap;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using Undying.Sound;
using UnityEngine;
using Undying.GameCharacter.Player;
using Debug = UnityEngine.Debug;

namespace Undying
{
    public class AnlingAttackAction : SGoap.Action, IPerformingAction, IDataBind<CharacterAIAgent>
    {
        [SerializeField] private float normalCoolDownTime = 3; // 攻击Anling的间隔
        [SerializeField] private float madCooldownTime = 1; // 当anling发狂的时候的攻击间隔
        [SerializeField] private AnimationPlayer animationPlayer;
        [SerializeField] private MeleeWeaponBehaviour weaponInstance;
        
        /// <summary>
        /// The anchor a move action walks toward: the target's position, with forward pointing from
        /// this transform to the target and an offset range of 1. With no target it falls back to
        /// this transform and a range of 0.8.
        /// </summary>
        public (Vector3 position, Vector3 forward, float offsetRange) ActionAnchor
        {
            get
            {
                var attackTarget = GetPotentialAttackTarget();
                if (attackTarget != null)
                {
                    var position = attackTarget.Position;
                    return (position, position - transform.position, 1);
                }
                else
                {
                    Debug.LogError($"无法到达攻击目标");
                    var t = transform;
                    return (t.position, t.forward, 0.8f);
                }
            }
        }

        public float MoveSpeed => 3;

        public bool SetDestinationContinuously => true;

        private IAttackTarget _attackTargetCache = null;
        /// <summary>
        /// The stopwatch is not running until the first PrePerform, so the first attack skips the
        /// cooldown check.
        /// </summary>
        private Stopwatch _attackCooldown;
        private CharacterAIAgent _aiAgent;

        public void Bind(CharacterAIAgent context)
        {
            _aiAgent = context;
        }

        private void Awake()
        {
            _attackCooldown = new Stopwatch();
            // The subscription is made in Awake, so weaponInstance must already be assigned in the
            // inspector.
            weaponInstance.OnHitTargetEvent += OnHitSomething;
        }

        public override bool IsUsable()
        {
            var cody = CharacterService.GetCody() as ICody;
            if (cody is { Appeasing: true })
            {
                return false;
            }
            
            if (GetPotentialAttackTarget() is not IAttackTarget attackTarget)
            {
                return false;
            }

            if (attackTarget is IDestructible { Destructed: true })
            {
                return false;
            }
            
            var anling = CharacterService.GetAnling();
            if (anling.IsStun)
            {
                return false;
            }

            // With the defaults, a mad Anling can attack every 1 second instead of every 3.
            var attackInterval = anling is IAnling { IsMad: true } ? madCooldownTime : normalCoolDownTime;
            // The cooldown is timed from the start of the previous attack, because PrePerform
            // restarts it, not from the end of the animation.
            if (_attackCooldown.IsRunning)
            {
                if (_attackCooldown.Elapsed.TotalSeconds < attackInterval)
                {
                    return false;
                }
            }

            return base.IsUsable();
        }

        public override bool PrePerform()
        {
            var anling = CharacterService.GetAnling();
            
            // PrePerform checks the target again, because it may have vanished or been destroyed
            // after IsUsable.
            if (GetPotentialAttackTarget() is not { } attackTarget)
            {
                return false;
            }
            
            if (attackTarget is IDestructible { Destructed: true })
            {
                return false;
            }
            
            _attackTargetCache = attackTarget;
            _attackCooldown.Restart();
            animationPlayer.Play(default, anling);

            weaponInstance.AttackStart();

            return true;
        }

        public override EActionStatus Perform()
        {
            return animationPlayer.Playing ? EActionStatus.Running : EActionStatus.Success;
        }

        public override bool PostPerform()
        {
            _attackTargetCache = null;
            weaponInstance.AttackEnd();
            return true;
        }

        public override void OnFailed()
        {
            animationPlayer.Stop();
            _attackTargetCache = null;
            weaponInstance.AttackEnd();
            base.OnFailed();
        }

        /// <summary>
        /// Runs for each weapon hit while the attack window is open; the player is never damaged.
        /// </summary>
        private void OnHitSomething(IAttackTarget attackTarget, Vector3 hitPos)
        {
            if (attackTarget is IPlayer) return;

            // BadGuy NPCs that NPCService marks as friends are skipped.
            if (attackTarget.AttackTargetType == AttackTargetType.BadGuy)
            {
                if (attackTarget is NPCController npcController)
                {
                    if (NPCService.CheckIsFriendNpc(npcController))
                    {
                        return;
                    }
                }
            }

            var attackDamage = AnlingService.GetAttackPower();
            var adjustPercent = AnlingService.GetCauseDamageAdjustPercent();
            // The adjustment is a fraction added to 1: a power of 10 with an adjustment of 0.2
            // gives 12 damage.
            var damage = attackDamage * (1 + adjustPercent);
            var anling = CharacterService.GetAnling();
            var fObj = weaponInstance.WeaponData.PushBackForce;

            switch (attackTarget.AttackTargetType)
            {
                case AttackTargetType.Enemy:
                case AttackTargetType.Animal:
                case AttackTargetType.Boss:
                {
                    DamageService.CauseDamage(attackTarget, anling, damage, hitPos, false, 0, fObj);
                    Debug.Log($"Anling攻击僵尸造成伤害");
                    break;
                }
                case AttackTargetType.Npc:
                case AttackTargetType.BadGuy:
                {
                    // Npc and BadGuy targets are damaged only when Anling implements IAnling,
                    // while Enemy, Animal and Boss targets are always damaged.
                    if (anling is IAnling)
                    {
                        DamageService.CauseDamage(attackTarget, anling, damage, hitPos, false, 0, fObj);
                    }

                    break;
                }
            }
            
            // The hit sound plays for every hit that reaches this point, including target types
            // the switch does not damage.
            SoundPlayer.PlayOneShot("event:/SFX/Weapons/Hit/HitFresh/HitFresh", attackTarget.Position);
        }

        /// <summary>
        /// Returns null when the agent has no "Attack" goal instance or when that goal has no
        /// target.
        /// </summary>
        private IAttackTarget GetPotentialAttackTarget()
        {
            if (_aiAgent.GetGoalInstance("Attack") is AttackGoal attackGoal)
            {
                if (attackGoal.AttackTarget != null)
                {
                    return attackGoal.AttackTarget;
                }
            }

            return null;
        }
    }
}
