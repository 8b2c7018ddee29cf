/*
 * Models a mineable ore node whose hit points live in a saved OreActor. Bind refills a depleted
 * node once enough game time has passed, or hides it if it is still empty. While hp is above zero,
 * each damage hit removes one hp, drops one weighted-random item, plays the hit effect and
 * restarts the opening timeline; Break drops a batch sized by the remaining hp and empties the
 * node. When hp reaches zero, CostHp records the respawn start time and fades the mesh out before
 * deactivating the object. Start binds the opening timeline to the model's Animator.
 */
using System;
using System.Threading;
using Bolt;
using Cinemachine;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using FMODUnity;
using Ludiq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Undying;
using Undying.Actor;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Service;

namespace Undying
{
    public class OreBehaviour : MonoActorBehaviour<OreActor>, IInteractTarget, IAttackTarget, IExistable, IHurtBoxOwner, IDurableSource,
                                IProgressReader, IStudyTarget, IOpeningPerformance, ICustomizeAttackedSound, IAimTarget, IDestructible
    {
        /// <summary>
        /// Game-time days a depleted ore waits before Bind refills it; the regrowth speed scale
        /// divides this wait.
        /// </summary>
        [SerializeField]
        private float respawnDays = 5f;

        /// <summary>
        /// Model local pose captured in BindingAnimationTrack; PlayOpeningAnimation and
        /// StopPlayOpeningAnimation snap the model back to this pose.
        /// </summary>
        private Vector3 startPos;
        private Vector3 startScale;
        private Quaternion startRot;
        /// <summary>
        /// Set only through BindingTimeline; while it is null, the opening animation neither binds
        /// nor plays.
        /// </summary>
        private TimelineAsset timeline;

        [SerializeField]
        private ParticleSystem hitVfx;

        [SerializeField]
        private MeshRenderer oreMeshRenderer;

        /// <summary>
        /// Full hp for a new or respawned ore, and the denominator of DurableValue.
        /// </summary>
        [SerializeField]
        private int initHp;

        /// <summary>
        /// Weighted drop table. DropOneUnitItem picks one entry per hit, and Break hands the whole
        /// table to OutputGenerateHelper with a total count.
        /// </summary>
        [SerializeField]
        private WeightedValue<ItemMaterial>[] dropConfig;

        [SerializeField]
        private PlayableDirector interactAnimation;

        [SerializeField]
        private GameObject Model;

        /// <summary>
        /// Saved state assigned in Bind. Available checks it for null, but the other members
        /// dereference it directly.
        /// </summary>
        private OreActor _ore;

        [Header("受击声音"), SerializeField]
        private string soundEventName;

        public string SoundEventName => soundEventName;

        private SearchTargetController searchTargetController;

        [Header("受击声音被检测范围"), SerializeField]
        private float soundRadius = 3f;

        /// <summary>
        /// Lazily creates a sound target of radius soundRadius at the ore's current position on
        /// first access, with hatred disabled, then reuses it.
        /// </summary>
        public SearchTargetController SearchTargetController
        {
            get
            {
                if (searchTargetController == null)
                {
                    searchTargetController = GameSpawn.CreateSoundTarget_AppointSearchType(soundRadius, transform.position,
                        transform, SearchDetectorUserType.Unknown);
                    searchTargetController.EnableHatred(false);
                }

                return searchTargetController;
            }
        }

        public override void Bind(OreActor actor)
        {
            _ore = actor;
            // A depleted ore refills to initHp only when the game seconds since respawnStartTime
            // exceed the scaled respawn time.
            if (_ore.hp == 0)
            {
                // Seconds per day times days, divided by the regrowth scale. For example, 5 days
                // at scale 2 gives 86400 * 5 / 2 = 216000 seconds.
                var time = 86400f * respawnDays * 1 / DifficultyService.GetResourceRegrowthSpeedScale();
                if (TimeService.GetGameTotalSeconds() - _ore.respawnStartTime > time)
                {
                    _ore.hp = initHp;
                }
            }

            // Checked again after the respawn test, so an ore that stays empty is hidden at once
            // without the fade.
            if (_ore.hp == 0)
            {
                InstantHide();
            }

            // Scales every dropped item count. Until Bind runs, the field keeps its default of 1.
            outputMultiplier = DungeonService.GetResourceRate();
        }

        public override OreActor Get_NewActor()
        {
            // A fresh ore starts at full hp with respawnStartTime set to -1.
            return new OreActor()
            {
                SerializeIdBytes = GetSerializedId(),
                ActorIdHash = GetActorId(),
                hp = initHp,
                respawnStartTime = -1
            };
        }

        public bool Available => _ore != null && _ore.hp > 0;

        public string GetDialogTitle()
        {
            return string.Empty;
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            return false;
        }

        public float InteractDistance => 10f;

        public int Priority => 0;

        public Transform HeadTransform => transform;
        public Transform FootTransform => transform;

        public AttackTargetType AttackTargetType => AttackTargetType.DamageProp;

        public int HitCostEndurance => 1;

        /// <summary>
        /// Removes exactly one hp per call, whatever the damage payload holds. A depleted ore
        /// ignores damage. CostHp runs first, so the hit that empties the node starts the fade but
        /// still drops its item.
        /// </summary>
        public void OnDamage(IAttackDamage attackDamage)
        {
            if (_ore.hp > 0)
            {
                CostHp(1);
                DropOneUnitItem();
                PlayHitEffect();
                PlayOpeningAnimation();
                // Flags the durability value as changed for whatever code reads DurableValueDirty.
                DurableValueDirty = true;
            }
        }

        public GameObject Entity => gameObject;

        public Vector3 Position => transform.position;

        public bool CanBeAttack => _ore.hp > 0;

        public bool IsActive => _ore.hp > 0;

        public IAttackTarget AttackTarget => this;
        public bool DurableValueDirty { get; set; }

        public float _Progress { get; set; }

        /// <summary>
        /// Fraction of hp left. For example, 3 hp out of an initHp of 10 gives 0.3.
        /// </summary>
        public float DurableValue => _ore.hp / (float)initHp;

        public event Action OnDurableValueChange;

        public event Action<bool> OnManualShowDurable;
        public Transform StudyAnchor => transform;
        public GameObject GameObject => gameObject;
        /// <summary>
        /// Exposes the serialized interactAnimation director under the interface name.
        /// </summary>
        public PlayableDirector openingAnimate { get => interactAnimation; set => interactAnimation = value; }
        public Transform model => Model ? Model.transform : null;
        public bool NeedAnimation => true;

        public void PlayOpeningAnimation()
        {
            // _animator comes from BindingAnimationTrack. Root motion is on only while the
            // animation plays, and the model is reset to its rest pose so that repeated hits
            // restart from the same pose.
            if (openingAnimate != null && model != null && timeline != null)
            {
                _animator.applyRootMotion = true;
                model.localPosition = startPos;
                model.localRotation = startRot;
                model.localScale = startScale;
                openingAnimate.Play();
            }
        }
        public void StopPlayOpeningAnimation()
        {
            // Stops playback, turns root motion off, then restores the rest pose so that the model
            // is not left where the timeline stopped.
            if (openingAnimate != null && model != null && timeline != null)
            {
                _animator.applyRootMotion = false;
                openingAnimate.Stop();
                model.localPosition = startPos;
                model.localRotation = startRot;
                model.localScale = startScale;
            }
        }
        public void BindingTimeline(object timeline)
        {
            // Any argument that is not a TimelineAsset leaves timeline null, which disables the
            // opening animation.
            this.timeline = timeline as TimelineAsset;
        }

        /// <summary>
        /// Only logs a red message naming this object when Model is unassigned; it assigns nothing.
        /// </summary>
        public void SetModel()
        {
            if (Model == null)
            {
                Debug.Log("<color=#FF0000>Model实例为空，请手动设置交互点对应的模型,交互点名称为" + gameObject.name + "</color>");
            }
        }

        private Animator _animator;
        /// <summary>
        /// Reuses the model's Animator or adds one, records the model's rest pose, assigns the
        /// timeline to the director, then wires the timeline outputs. Start calls it, so timeline
        /// must be bound before then.
        /// </summary>
        public void BindingAnimationTrack()
        {
            if (model == null || timeline == null)
                return;
            if (model.GetComponent<Animator>() == null)
            {
                _animator = model.AddComponent<Animator>();
            }
            else
            {
                _animator = model.GetComponent<Animator>();
            }

            startPos = model.localPosition;
            startRot = model.localRotation;
            startScale = model.localScale;
            openingAnimate.playableAsset = timeline;
            if (timeline == null)
            {
                Debug.Log("这个交互点的model没有添加到配置文件里，model名字为：" + model.name);
                return;
            }

            foreach (PlayableBinding b in openingAnimate.playableAsset.outputs)
            {
                // The output stream named "Opening" is driven by the model's Animator.
                if (b.streamName == "Opening")
                {
                    openingAnimate.SetGenericBinding(b.sourceObject, _animator);
                }

                // In each control track, every clip's exposed source game object reference is
                // resolved to the model itself.
                if (b.sourceObject is ControlTrack)
                {
                    ControlTrack c = b.sourceObject as ControlTrack;

                    foreach (TimelineClip d in c.GetClips())
                    {
                        ControlPlayableAsset ct = d.asset as ControlPlayableAsset;
                        openingAnimate.SetReferenceValue(ct.sourceGameObject.exposedName,
                                                         model.gameObject);
                    }
                }
            }
        }

        public Vector3 GetAimHeadPosition => transform.position;
        public Vector3 GetAimBodyPosition => transform.position;
        /// <summary>
        /// Aim marker sits 0.5 units above the ore's position.
        /// </summary>
        public Vector3 GetAimTrianglePosition => GetAimHeadPosition + new Vector3(0f, 0.5f, 0f);
        public Transform Transform => transform;
        public int AimPriority => 0;

        public void OnBeAimed()
        {
        }

        public void OnAimedUpdate()
        {
        }

        public void OnBeAimedCancel()
        {
        }
        
        /// <summary>
        /// Aimable while any hp remains; Destructed exactly at zero hp.
        /// </summary>
        public bool Aimable => Hp > 0f;
        public bool Destructed => Hp == 0f;
        public float DestroyExp => 1;

        public bool CanBeAttackWhenDestructed => false;

        public float Hp => _ore.hp;

        /// <summary>
        /// Plays the hit effect only; it does not change hp.
        /// </summary>
        public void OnHit()
        {
            PlayHitEffect();
        }

        private void Start()
        {
            BindingAnimationTrack();
        }

        private float outputMultiplier = 1;

        public void Break(int additionalOutputCount)
        {
            // Total output equals remaining hp plus the extra count. For example, 4 hp with 2
            // additional gives 6.
            var outputs =
                OutputGenerateHelper.GetOutputsFromWeightedDropConfig(dropConfig, _ore.hp + additionalOutputCount);
            foreach (var output in outputs)
            {
                // Each count is scaled by the multiplier and truncated. For example, 3 items at
                // 1.5 gives 4.
                ItemService.DropItemAtCircleRandom(
                    ItemService.CreateItemInfo(output.itemId, (int) (output.count * outputMultiplier)), transform.position, 1f, true);
            }

            // Empties the node. Even on an already empty ore, CostHp(0) still stamps a new respawn
            // start and starts another fade.
            CostHp(_ore.hp);
        }

        /// <summary>
        /// Bands by remaining hp: 7 or more costs 3, 4 to 6 costs 2, and 3 or less costs 1. For
        /// example, 5 hp costs 2.
        /// </summary>
        public int CalculateEnduranceCost()
        {
            var cost = 0;
            if (Hp >= 7)
            {
                cost = 3;
            }
            else if (Hp >= 4 && Hp <= 6)
            {
                cost = 2;
            }
            else if (Hp <= 3)
            {
                cost = 1;
            }

            return cost;
        }

        private void PlayHitEffect()
        {
            if (hitVfx != null)
            {
                hitVfx.Play();
            }
        }

        /// <summary>
        /// Cached shader property id for the alpha value that the fade animates.
        /// </summary>
        private static readonly int Alpha = Shader.PropertyToID("_Alpha");

        private async UniTask FadeAsync(CancellationToken token)
        {
            // Moves the mesh to the Foliage layer and disables any child NavMeshObstacle before
            // fading, so the node stops blocking navigation while it disappears.
            oreMeshRenderer.gameObject.layer = LayerMask.NameToLayer("Foliage");
            NavMeshObstacle obstacle = gameObject.GetComponentInChildren<NavMeshObstacle>();
            if (obstacle != null)
            {
                obstacle.enabled = false;
            }

            MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
            oreMeshRenderer.SetPropertyBlock(materialPropertyBlock);
            // Starts the tween from alpha 1; the getter reads back from this same block.
            materialPropertyBlock.SetFloat(Alpha, 1);
            // Linear tween from 1 to 0 over 3 seconds. Each step reapplies the block to the
            // renderer. The token comes from this object's destruction.
            await DOTween.To(() => materialPropertyBlock.GetFloat(Alpha),
                         x =>
                         {
                             materialPropertyBlock.SetFloat(Alpha, x);
                             oreMeshRenderer.SetPropertyBlock(materialPropertyBlock);
                         }, 0, 3)
                        .SetEase(Ease.Linear)
                        .WithCancellation(token);
            InstantHide();
        }

        /// <summary>
        /// Deactivates the whole object, not just the mesh.
        /// </summary>
        private void InstantHide()
        {
            gameObject.SetActive(false);
        }

        private void DropOneUnitItem()
        {
            // Drops one weighted entry's count, scaled by the multiplier, within a radius of 1
            // around the ore.
            var weightedValueList = WeightedValue<ItemMaterial>.RandomSelectOne(dropConfig);
            ItemService.DropItemAtCircleRandom(
                ItemService.CreateItemInfo(weightedValueList.value.itemId,
                                           (int) (weightedValueList.value.count * outputMultiplier)), transform.position, 1f, true);
        }

        private void CostHp(int value)
        {
            // Clamped to the range 0 to initHp. For example, 2 hp minus 5 gives 0.
            _ore.hp = Mathf.Clamp(_ore.hp - value, 0, initHp);
            if (_ore.hp == 0)
            {
                // Game seconds are truncated to int and later compared in Bind. The fade runs
                // fire-and-forget.
                _ore.respawnStartTime = (int) TimeService.GetGameTotalSeconds();
                FadeAsync(gameObject.GetCancellationTokenOnDestroy()).Forget();
            }
        }
    }
}
