/*
 * Runs the partner's slingshot attack as a planner action. It keeps a dictionary of candidate
 * targets in the shared data component, drops candidates that are gone, cannot be attacked or are
 * out of weapon range, and picks the current target by sorting the rest. Candidates come from the
 * attack-success event, from whoever is catching Anling, and from outside callers of
 * AddAttackTargetToSet. PrePerform starts an async Shoot task that plays a shot animation, Perform
 * reports Running while that task is pending, and PostPerform or OnFailed clears the target.
 * OnFire and OnRapidFire spawn projectiles aimed at the target's head, or at its foot when the
 * head is blocked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityAtoms;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using Undying.Actor;
using Undying.AI;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using Undying.Utils;
using Random = UnityEngine.Random;

namespace Undying
{
    /// <summary>
    /// ActionAnchor, MoveSpeed and SetDestinationContinuously are the IPerformingAction members;
    /// all target state lives in the data component, not in this class.
    /// </summary>
    public class AIShootAction : AIBasicAction, IPerformingAction
    {
        /// <summary>
        /// Only IsHoldHands is read here: while it is true, every candidate and the current target
        /// are cleared on each physics step.
        /// </summary>
        [SerializeField]
        private CodyPartnerController cody;
        /// <summary>
        /// Event name sent on the event bus in PostPerform, together with the whole target tuple.
        /// </summary>
        [SerializeField]
        private StringConstant attackEvent;

        /// <summary>
        /// Shoot picks one of these four players: a rapid variant when CodyService.CanRapidShoot is
        /// set, and a crouch variant when _crouch is set.
        /// </summary>
        [SerializeField]
        private AnimationPlayer normalShotAnimationPlayer;

        [SerializeField]
        private AnimationPlayer normalRapidShotAnimationPlayer;

        [SerializeField]
        private AnimationPlayer crouchShotAnimationPlayer;

        [SerializeField]
        private AnimationPlayer crouchRapidShotAnimationPlayer;

        /// <summary>
        /// Spawn point of every projectile, and the origin of the line-of-sight raycast in
        /// GetBulletTrackTarget.
        /// </summary>
        [SerializeField]
        private Transform bulletAnchor;

        /// <summary>
        /// Parent for the charge VFX instance that Shoot creates for a charged shot.
        /// </summary>
        [SerializeField]
        private Transform rightHandAnchor;

        [SerializeField]
        private Animator animator;

        /// <summary>
        /// Played in PrePerform when the chosen target became a target by catching Anling.
        /// </summary>
        [SerializeField]
        private UnityEngine.Playables.PlayableDirector helpCaughtAnlingVoice;

        /// <summary>
        /// Creates the projectiles; each creation passes a hit callback that spawns hit FX and
        /// reports the hit to the partner.
        /// </summary>
        [SerializeField]
        private SlingshotBehaviour weapon;

        /// <summary>
        /// Asset address that the assets manager instantiates in Shoot, only for charged shots.
        /// </summary>
        [SerializeField]
        private string chargeDoneVFXPrefab = "Assets/_GameAssets/scenes/maps/common_fx_1/res/VFX_Gameplay_AimShot.prefab";

        [SerializeField]
        private AIShootActionData data;

        /// <summary>
        /// Rolled once per PrePerform against CodyService.ChargePossibility; it selects the charged
        /// projectile id and the charge VFX.
        /// </summary>
        private bool _chargeShoot;
        /// <summary>
        /// The projectile and ammo of the last FireOnTarget call, reused by OnRapidFire so
        /// follow-up shots match the first one without reading the equipment again.
        /// </summary>
        private string _lastProjectileId;
        private string _lastAmmo;
        /// <summary>
        /// Created in PrePerform and cancelled in OnFailed; it stays null until the first
        /// PrePerform.
        /// </summary>
        private CancellationTokenSource _tokenSource;
        /// <summary>
        /// Polled by Perform and never awaited directly.
        /// </summary>
        private UniTask _shootTask;

        /// <summary>
        /// Only colliders on this layer can block the head raycast.
        /// </summary>
        private LayerMask _defaultLayerMask;

        /// <summary>
        /// Scratch list, because removing entries from the dictionary while enumerating it would
        /// throw.
        /// </summary>
        private readonly List<IAttackTarget> _potentialAttackTargetsToRemove = new();

        /// <summary>
        /// Reused sort buffer, cleared before each fill.
        /// </summary>
        private readonly List<IAttackTarget> _orderedAttackTargets = new();
        /// <summary>
        /// Set by the fire callbacks; once it is true, FixedUpdate stops turning the agent toward
        /// the target.
        /// </summary>
        private bool _fired;
        /// <summary>
        /// Returns position, facing direction and a radius of 0.5. With no live target it returns
        /// the current pose. Otherwise it returns the safe position from SafePositionTool, or the
        /// current position if none is found. The direction is measured from the current position
        /// even when a safe position is returned, and it is not flattened, so it keeps any height
        /// difference.
        /// </summary>
        public (Vector3, Vector3, float) ActionAnchor
        {
            get
            {
                if (!data.attackTarget.Item1.IsExist())
                {
                    var transform = this.transform;
                    return (transform.position, transform.forward, 0.5f);
                }

                var nowPos = this.transform.position;
                if (_safePositionTool.Find(this.transform.position, out var safePos))
                {
                    return (safePos, data.attackTarget.Item1.Position - nowPos, 0.5f);
                }

                return (nowPos, data.attackTarget.Item1.Position - nowPos, 0.5f);
            }
        }
        public float MoveSpeed => 3f;
        public bool SetDestinationContinuously => false;
        /// <summary>
        /// True from PrePerform until PostPerform or OnFailed; it gates the turning in FixedUpdate.
        /// </summary>
        private bool _running;
        /// <summary>
        /// Trigger set in PostPerform after each completed shot.
        /// </summary>
        private static readonly int Reload = Animator.StringToHash("Reload");

        private SafePositionTool _safePositionTool;
        private bool _crouch;
        public bool Crouch => _crouch;
        private CodyPartnerController _partnerCody;
        private float _attackDistance;

        private void Awake()
        {
            _defaultLayerMask = LayerMask.GetMask("Default");
            _safePositionTool = new SafePositionTool(0f);
            // Registered here and unregistered in OnDestroy, so the handler is removed together
            // with the component.
            EventService.Register(GameEvents.AttackSuccess, OnAttackEvent);
        }

        private void Start()
        {
            _partnerCody = Agent.GetComponent<CodyPartnerController>();
            // Range limit for CheckPotentialAttackTargetAvailable, taken from the slingshot's
            // weapon data.
            _attackDistance = SingletonData.WeaponDatabase.GetWeaponData("Item_Weapon_Range_Slingshot_T01").BaseDistance;
        }

        /// <summary>
        /// Refreshes the target on every physics step, then turns the agent toward it on yaw only
        /// while a shot is running and not yet fired.
        /// </summary>
        private void FixedUpdate()
        {
            UpdateAttackTarget();
            if (data.attackTarget.Item1 == null)
            {
                return;
            }

            // Turning is capped at 360 degrees per second, so with a 0.02 s step the agent turns
            // at most 7.2 degrees per call.
            var interval = Time.fixedDeltaTime;
            if (_running && !_fired)
            {
                var ownPos = this.Agent.transform.position;
                var targetPos = data.attackTarget.Item1.Position;
                var forward = targetPos - ownPos;
                forward.y = 0;
                forward.Normalize();
                var qua = Quaternion.LookRotation(forward, Vector3.up);
                this.Agent.transform.rotation = Quaternion.RotateTowards(this.Agent.transform.rotation, qua,
                    360 * interval);
            }
        }

        /// <summary>
        /// Drops stale candidates, adds Anling's catcher, and picks a new target only when none is
        /// set. An existing target is kept even if a nearer or higher-priority candidate shows up.
        /// </summary>
        public void UpdateAttackTarget()
        {
            if (cody.IsHoldHands)
            {
                ClearAllAttack();
                return;
            }

            _potentialAttackTargetsToRemove.Clear();
            foreach (var (target, _) in data.potentialAttackTargets)
            {
                if (!CheckPotentialAttackTargetAvailable(target))
                {
                    _potentialAttackTargetsToRemove.Add(target);
                }
            }

            foreach (var target in _potentialAttackTargetsToRemove)
            {
                data.potentialAttackTargets.Remove(target);
            }


            // If Anling is being caught and the catcher is itself attackable and passes the
            // shoot-skill check, the catcher becomes a candidate. AddAttackTargetToSet ignores
            // duplicates, so running this every step adds it only once.
            var anlingCatcher = CharacterService.GetAnling() as ICatcherTarget;
            if (anlingCatcher is { CatchContext: not null })
            {
                IAttackTarget attackTarget = null;
                if (anlingCatcher.CatchContext.Catcher is IAttackTarget target)
                {
                    attackTarget = target;
                }

                if (attackTarget != null && CodyService.CheckShootSkill(attackTarget))
                {
                    AddAttackTargetToSet(attackTarget, BecomeTargetReasonType.CatchAnling);
                }
            }

            if (data.attackTarget.Item1 == null)
            {
                if (data.potentialAttackTargets.Count > 0)
                {
                    _orderedAttackTargets.Clear();
                    foreach (var (iAttackTarget, _) in data.potentialAttackTargets)
                    {
                        _orderedAttackTargets.Add(iAttackTarget);
                    }

                    // Non-CallAttack candidates come first, then nearer ones. Example: A
                    // (AnlingAttack, 5 m), B (CallAttack, 2 m) and C (CatchAnling, 3 m) sort as C,
                    // A, B, so C is chosen.
                    _orderedAttackTargets.Sort(Compare);
                    var shootTarget = _orderedAttackTargets.First();
                    // The candidate's info is stored with it, so PrePerform can read why it became
                    // the target.
                    data.attackTarget = (shootTarget, data.potentialAttackTargets[shootTarget]);
                    Debug.Log($"设置攻击目标为{shootTarget.Entity}");
                }
            }
        }

        private void OnDestroy()
        {
            EventService.UnRegister(GameEvents.AttackSuccess, OnAttackEvent);
        }


        public override bool IsProceduralPreconditionMet(Dictionary<string, float> currentState)
        {
            // 蹲下时可以打
            if (_partnerCody.Crouching)
            {
                return true;
            }

            if (_partnerCody.CurrentAIState == AIStateType.PullLeashing)
            {
                return true;
            }

            // Only the presence of the key matters; its value is never checked.
            if (currentState.TryGetValue("AroundPerformingActionAnchor", out var result))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Usable only when the Cody is bound (or is not an actor behaviour), may attack, has
        /// finished reloading, has the slingshot equipped, and has a target that passes the
        /// shoot-skill check.
        /// </summary>
        public override bool IsUsable()
        {
            var cody = CharacterService.GetCody();
            // A Cody that is not an IActorBehaviour skips this check.
            if (cody is IActorBehaviour and { Bound: false })
            {
                return false;
            }

            var partner = cody as IPartnerCody;
            if (partner is not { AllowAttack: true })
            {
                return false;
            }

            if (partner.RemainReloadTimeNormalized > 0)
            {
                return false;
            }

            var equip = cody.GetEquipment(EquipmentSlotType.E_Weapon);
            if (equip == ItemReference.Null)
            {
                return false;
            }

            if (equip.ItemId != "Item_Weapon_Range_Slingshot_T01")
            {
                return false;
            }

            if (data.attackTarget.Item1 == null)
            {
                return false;
            }

            return CodyService.CheckShootSkill(data.attackTarget.Item1) && base.IsUsable();
        }

        /// <summary>
        /// Checks the target again before acting. A target that vanished, left range or was removed
        /// from the candidate set is cleared, and the action fails.
        /// </summary>
        public override bool PrePerform() //当首次执行瞬间会被调用。(用于准备行动 可选)
        {
            if (data.attackTarget.Item1 == null)
            {
                return false;
            }

            if (!CheckPotentialAttackTargetAvailable(data.attackTarget.Item1))
            {
                data.attackTarget = (null, null);
                return false;
            }

            if (data.attackTarget.Item2.becomeTargetReason == BecomeTargetReasonType.CatchAnling)
            {
                helpCaughtAnlingVoice.Play();
                DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.AIStart,null,null);
            }

            var player = Agent.GetComponent<IPartner>();
            // Example: with ChargePossibility 0.3, roughly three shots in ten are charged.
            _chargeShoot = Random.Range(0f, 1f) < CodyService.ChargePossibility;
            _tokenSource = new CancellationTokenSource();
            // The task starts running here; resetting _fired and setting _running afterwards lets
            // FixedUpdate begin turning the agent toward the target.
            _shootTask = Shoot(player, _chargeShoot, _tokenSource.Token);
            _fired = false;
            _running = true;

            return base.PrePerform();
        }

        /// <summary>
        /// Any status other than Pending, including cancelled or faulted, is reported as Success.
        /// </summary>
        public override SGoap.EActionStatus Perform()
        {
            if (_shootTask.Status == UniTaskStatus.Pending)
            {
                return SGoap.EActionStatus.Running;
            }

            return SGoap.EActionStatus.Success;
        }

        /// <summary>
        /// Reports the attack on the event bus, clears the target, triggers the Reload animation
        /// and puts the Cody's shooting into cooldown.
        /// </summary>
        public override bool PostPerform() // 行动成功后(Complete)会被调用(可选)
        {
            normalShotAnimationPlayer.Stop();
            crouchShotAnimationPlayer.Stop();
            var cody = CharacterService.GetPartnerPlayer();
            if (data.attackTarget.Item1 != null)
            {
                EventBus.EventBusSystem.Instance.Trigger(attackEvent.Value, "Cody", data.attackTarget);
            }

            // Clearing the target here lets UpdateAttackTarget choose the next candidate on the
            // following physics step.
            data.attackTarget = (null, null);
            Debug.Log("设置攻击目标为空");
            _running = false;
            animator.SetTrigger(Reload);
            var playerCody = CharacterService.GetCody() as ICody;
            if (playerCody != null)
            {
                playerCody.ShootEnterCoolDown();
            }

            return base.PostPerform();
        }

        public override void OnFailed() // 执行知识库行动失败后仍会被调用(可选)
        {
            // Cancelling the token stops the animation Play awaited in Shoot.
            _tokenSource?.Cancel();
            data.attackTarget = (null, null);
            Debug.Log("设置攻击目标为空");
            _running = false;
            base.OnFailed();
        }

        /// <summary>
        /// Marks the shot as fired. With a target it uses FireOnTarget, which costs endurance and
        /// ammo; without one it shoots along the component's forward axis.
        /// </summary>
        public void OnFire()
        {
            _fired = true;
            var spawnPos = bulletAnchor.position;
            if (data.attackTarget.Item1 != null)
            {
                FireOnTarget(spawnPos, data.attackTarget.Item1.Entity, true);
            }
            else
            {
                FireOnDirection(spawnPos, transform.forward, true);
            }
        }

        /// <summary>
        /// Follow-up shot: it reuses the projectile and ammo from the last FireOnTarget and costs
        /// nothing.
        /// </summary>
        public void OnRapidFire()
        {
            _fired = true;
            var spawnPos = bulletAnchor.position;
            if (data.attackTarget.Item1 != null)
            {
                var bulletTrackTarget = GetBulletTrackTarget(data.attackTarget.Item1.Entity);
                SpawnTargetProjectile(_lastProjectileId, spawnPos, data.attackTarget.Item1.Entity, bulletTrackTarget,
                    _lastAmmo, false);
            }
            else
            {
                FireOnDirection(spawnPos, transform.forward, false);
            }
        }

        /// <summary>
        /// Ammo is an empty string when no slingshot ammo is equipped. The projectile id depends on
        /// the charge flag and the ammo. Both are saved for OnRapidFire.
        /// </summary>
        private void FireOnTarget(Vector3 spawnPos, GameObject target, bool costEnduranceAndAmmo)
        {
            var equipSlingshotAmmo = CodyService.GetEquipmentItemReference(EquipmentSlotType.E_SlingshotAmmo);
            var ammo = string.Empty;
            if (!equipSlingshotAmmo.Equals(ItemReference.Null))
            {
                ammo = equipSlingshotAmmo.ItemId;
            }

            var projectileId = CodyService.GetProjectileId(_chargeShoot, ammo);
            var bulletTrackTarget = GetBulletTrackTarget(target);
            SpawnTargetProjectile(projectileId, spawnPos, target, bulletTrackTarget, ammo, costEnduranceAndAmmo);
            _lastProjectileId = projectileId;
            _lastAmmo = ammo;
        }

        /// <summary>
        /// Here the shot counts as charged only if the Cody is an ICody and the charge roll
        /// succeeded; the hit callback passes costAmmo on to the partner.
        /// </summary>
        private void FireOnDirection(Vector3 spawnPos, Vector3 direction, bool costAmmo)
        {
            var ammo = string.Empty;
            var itemReference = CodyService.GetEquipmentItemReference(EquipmentSlotType.E_SlingshotAmmo);
            if (!itemReference.GetItemInfo().Equals(ItemInfo.Null))
            {
                ammo = itemReference.ItemId;
            }

            var isBreak = CharacterService.GetCody() is ICody && _chargeShoot;
            var projectileId = CodyService.GetProjectileId(isBreak, ammo);
            weapon.CreateDirectionProjectile(projectileId, spawnPos, direction,
                (attackTarget, hitPos) =>
                {
                    FXService.CreateAttackFX(AttackEffectType.SlingShot, AttackTargetType.Default, hitPos);
                    _partnerCody.AfterSlingshotHit(attackTarget, ammo, costAmmo);
                });
        }

        /// <summary>
        /// Passes a zero curve vector; the returned projectile object is not used by the callers in
        /// this class.
        /// </summary>
        private GameObject SpawnTargetProjectile(string projectileId, Vector3 spawnPos, GameObject hitTarget,
            Transform trackTarget, string ammo, bool costEnduranceAndAmmo)
        {
            var curve = new Vector3(0f, 0f, 0f);
            return weapon.CreateTargetProjectile(projectileId, spawnPos, hitTarget, trackTarget, curve,
                (attackTarget, hitPos) =>
                {
                    FXService.CreateAttackFX(AttackEffectType.SlingShot, AttackTargetType.Default, hitPos);
                    _partnerCody.AfterSlingshotHit(attackTarget, ammo, costEnduranceAndAmmo);
                });
        }

        /// <summary>
        /// For a charged shot it first awaits the VFX load and attaches the instance to the right
        /// hand, then plays the chosen shot animation. The task completes when Play completes. The
        /// token is not passed to the load, so a cancellation during loading only takes effect at
        /// Play.
        /// </summary>
        private async UniTask Shoot(IPlayer player, bool charged, CancellationToken token)
        {
            if (charged)
            {
                var instance =
                    await SF.PureSingleton<SF.SAssetsManager>.Instance.InstantiateAsync(chargeDoneVFXPrefab);
                instance.transform.SetPositionAndRotation(rightHandAnchor.position, Quaternion.identity);
                instance.transform.SetParent(rightHandAnchor);
            }

            AnimationPlayer animationPlayer = null;
            if (CodyService.CanRapidShoot)
            {
                animationPlayer = _crouch ? crouchRapidShotAnimationPlayer : normalRapidShotAnimationPlayer;
            }
            else
            {
                animationPlayer = _crouch ? crouchShotAnimationPlayer : normalShotAnimationPlayer;
            }

            await animationPlayer.Play(token, player);
        }

        /// <summary>
        /// Aims at the target's head unless a Default-layer collider lies between the bullet anchor
        /// and the head; in that case it aims at the foot. A target with no IAttackTarget component
        /// uses its own transform for both.
        /// </summary>
        private Transform GetBulletTrackTarget(GameObject hitTarget)
        {
            Transform headTarget = null;
            Transform footTarget = null;
            if (!hitTarget.TryGetComponent(out IAttackTarget attackTarget))
            {
                // The next lookup tries an IZombie component cast to IAttackTarget.
                if (hitTarget.TryGetComponent(out IZombie zombie))
                {
                    attackTarget = zombie as IAttackTarget;
                }
                else
                {
                    hitTarget.TryGetComponent(out attackTarget);
                }
            }

            if (attackTarget != null)
            {
                headTarget = attackTarget.HeadTransform;
                footTarget = attackTarget.FootTransform;
            }
            else
            {
                headTarget = footTarget = hitTarget.transform;
            }

            var bulletStartPos = bulletAnchor.position;
            var relative = headTarget.transform.position - bulletStartPos;
            var distance = relative.magnitude;
            var dir = relative.normalized;
            var ray = new Ray
            {
                origin = bulletStartPos,
                direction = dir
            };
            // Trigger colliders and layers other than Default never count as blocking.
            bool headBlocked = Physics.Raycast(ray, out _, distance, _defaultLayerMask,
                QueryTriggerInteraction.Ignore);
            return headBlocked ? footTarget : headTarget;
        }

        /// <summary>
        /// Returns null for a target that is already a candidate, and otherwise returns the new
        /// info. Only one CallAttack candidate is kept: calling on A and then B leaves just B
        /// flagged, although A stays the current target if it already was.
        /// </summary>
        public PotentialAttackTargetInfo AddAttackTargetToSet(IAttackTarget attackTarget,
            BecomeTargetReasonType reasonType)
        {
            if (data.potentialAttackTargets.ContainsKey(attackTarget))
            {
                return null;
            }

            if (reasonType == BecomeTargetReasonType.CallAttack)
            {
                var clearTarget = data.potentialAttackTargets.FirstOrDefault(p =>
                    p.Value.becomeTargetReason == BecomeTargetReasonType.CallAttack).Key;
                if (clearTarget != null)
                {
                    data.potentialAttackTargets.Remove(clearTarget);
                }
            }

            var attackTargetInfo = new PotentialAttackTargetInfo { becomeTargetReason = reasonType };
            data.potentialAttackTargets.Add(attackTarget, attackTargetInfo);
            Debug.Log($"添加攻击目标到列表 {attackTarget.Entity}");
            return attackTargetInfo;
        }

        /// <summary>
        /// A target is available when it exists, is still in the candidate set, can be attacked and
        /// is within slingshot range. Example: with a range of 10, a target 12 m away fails and is
        /// dropped on the next update.
        /// </summary>
        private bool CheckPotentialAttackTargetAvailable(IAttackTarget attackTarget)
        {
            if (!attackTarget.IsExist())
            {
                return false;
            }

            if (!data.potentialAttackTargets.TryGetValue(attackTarget, out _))
            {
                return false;
            }

            if (!attackTarget.CanBeAttack)
            {
                return false;
            }

            // The plant giant boss is exempt from the range limit.
            if (attackTarget is not BossController_PlantGiant)
            {
                if (Vector3.Distance(attackTarget.Position, transform.position) > _attackDistance)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Null candidates sort first. Equal distances compare as 0, so their order after List.Sort
        /// is not fixed.
        /// </summary>
        private int Compare(IAttackTarget x, IAttackTarget y)
        {
            if (x == y)
            {
                return 0;
            }

            if (y == null)
            {
                return 1;
            }

            if (x == null)
            {
                return -1;
            }

            var attackTargetInfoY = data.potentialAttackTargets[y];
            var attackTargetInfoX = data.potentialAttackTargets[x];
            // A CallAttack target sorts after a non-call target, whichever side it is on.
            if (attackTargetInfoX.becomeTargetReason == BecomeTargetReasonType.CallAttack &&
                attackTargetInfoY.becomeTargetReason != BecomeTargetReasonType.CallAttack)
            {
                return 1;
            }

            if (attackTargetInfoY.becomeTargetReason == BecomeTargetReasonType.CallAttack &&
                attackTargetInfoX.becomeTargetReason != BecomeTargetReasonType.CallAttack)
            {
                return -1;
            }

            // Distances are full 3D, so height differences count.
            var source = transform.position;
            var xDistance = Vector3.Distance(x.Position, source);
            var yDistance = Vector3.Distance(y.Position, source);
            if (xDistance == yDistance)
            {
                return 0;
            }

            if (xDistance > yDistance)
            {
                return 1;
            }

            return -1;
        }

        /// <summary>
        /// Zombies and humans that pass the shoot-skill check become AnlingAttack candidates,
        /// except NPCs that have not attacked and any IPlayer.
        /// </summary>
        private void OnAttackEvent(object[] args)
        {
            var name = args[0] as string;
            var attackTarget = args[1] as IAttackTarget;
            if (attackTarget is IZombie or IHuman)
            {
                if (CodyService.CheckShootSkill(attackTarget))
                {
                    if (attackTarget is INPC { HasAttackUs: false })
                    {
                        return;
                    }

                    if (attackTarget is IPlayer)
                    {
                        return;
                    }

                    AddAttackTargetToSet(attackTarget, BecomeTargetReasonType.AnlingAttack);
                }
            }
        }

        /// <summary>
        /// Removes the single CallAttack candidate if there is one; the current target is left as
        /// it is.
        /// </summary>
        public void ClearCallAttack()
        {
            var keyValuePair = data.potentialAttackTargets.Where(pair =>
                    pair.Value.becomeTargetReason == BecomeTargetReasonType.CallAttack)
                .Select(x => x.Key).FirstOrDefault();
            if (keyValuePair != null)
            {
                data.potentialAttackTargets.Remove(keyValuePair);
            }
        }

        /// <summary>
        /// Used while holding hands; it empties both the candidate set and the current target.
        /// </summary>
        private void ClearAllAttack()
        {
            data.potentialAttackTargets.Clear();
            data.attackTarget = (null, null);
        }
    }
}
