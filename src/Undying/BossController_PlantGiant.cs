/*
 * Runs a plant boss whose HP lives in a reactive property that feeds its health bar, and which
 * picks and plays skills on its own each physics step. ActiveBoss calls InitBossStage, which sets
 * HP from the stage type and calls BossBattleInit to select a BossStage. The selected BossStage
 * holds distance-gated skill bundles, each made of SkillCasters that wrap a skill setting and its
 * cooldown. FixedUpdate ticks every cooldown and either updates the running skill or starts the
 * first one allowed. SkillAttack and SkillEnd, called from outside, apply a skill's hit and
 * release it. Death stops the running skill, disables the registered venom pools and completes a
 * quest task.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Undying.GameCharacter.Player;
using Undying.Service;
using UnityEngine;
using UnityEngine.Playables;
using Undying.GameCharacter.Buff;
using Cysharp.Threading.Tasks.Linq;
using System;
using System.Linq;

namespace Undying
{
    public class BossController_PlantGiant : MonoBehaviour,
    IAimTarget, IExistable, IMinimapActor, IAttackTarget, IAttacker, IHurtBoxOwner, ILife, IDestructible, DetectorUser, IDisableViewFilter, IWeakPointOwner
    {
        #region Serialize Fields

        /// <summary>
        /// Indexed by the stage number given to InitBossStage; each entry supplies the HP values,
        /// the skill bundle index, the death animation and the quest task.
        /// </summary>
        [SerializeField] PlantGiantBossStage[] _bossTypes;

        [SerializeField]
        SkinnedMeshRenderer[] _skins;

        [SerializeField] Transform headTransform;

        [SerializeField] DurableIndicator _hpBar;

        [SerializeField] GameObject _hitBox;

        [SerializeField] GameObject[] hitBoxs;

        /// <summary>
        /// BossBattleInit registers the boss as user of these detectors, which is how their hits
        /// reach OnAttack.
        /// </summary>
        [SerializeField] Detector[] _attackBoxs;

        [SerializeField] Animator _animator;

        /// <summary>
        /// Used only for drawing gizmos.
        /// </summary>
        [SerializeField] FanSet[] _fanSets;

        [SerializeField] float _damageFXOffset = 1.7f;

        #endregion

        #region Properties

        /// <summary>
        /// Starts at 0; InitBossStage sets the real value and subscribes the health bar to it.
        /// </summary>
        readonly AsyncReactiveProperty<int> _hp = new AsyncReactiveProperty<int>(0);

        public bool Destructed => Dead;
        public float DestroyExp => 0;
        public bool CanBeAttackWhenDestructed => false;
        /// <summary>
        /// Head and body aim points are the same spot, lifted by _damageFXOffset above the root.
        /// </summary>
        public Vector3 GetAimHeadPosition => transform.position + new Vector3(0, _damageFXOffset, 0);

        public Vector3 GetAimBodyPosition => transform.position + new Vector3(0, _damageFXOffset, 0);

        public Vector3 GetAimTrianglePosition => GetAimHeadPosition + new Vector3(0, 0.5f, 0);
        public Transform Transform => transform;
        public int AimPriority => 0;

        public bool MinimapProxyActive => !IsDead;
        /// <summary>
        /// Highlights every skin and forces the health bar visible; with no skin array it returns
        /// before touching the bar, and OnBeAimedCancel undoes both steps in the same way.
        /// </summary>
        public void OnBeAimed()
        {
            if (_skins == null)
                return;
            foreach (var skin in _skins)
            {
                PlayerLockOnService.EnableMeshHighlight(skin);
            }
            _hpBar.OnManualShow(true);
        }

        public void OnAimedUpdate()
        {
        }

        public void OnBeAimedCancel()
        {
            if (_skins == null)
                return;
            foreach (var skin in _skins)
            {
                PlayerLockOnService.DisableMeshHighlight(skin);
            }
            _hpBar.OnManualShow(false);
        }

        public bool Aimable
        {
            get
            {
                // Unity's overloaded equality makes a destroyed component compare equal to null,
                // so a destroyed boss reports not aimable.
                if (this == null)
                    return false;
                if (!_inited || !_battleActive)
                    return false;
                if (IsDead)
                    return false;
                return true;
            }
        }

        public bool ManualAimEnable => true;

        public bool AutoAimEnable => true;
        #endregion

        #region Interface Implement

        public GameObject Entity => gameObject;

        public Vector3 Position => transform.position;

        public bool CanBeAttack => !IsDead && _battleActive;

        public Transform HeadTransform => headTransform ? headTransform : transform;

        public Transform FootTransform => transform;

        public AttackTargetType AttackTargetType => AttackTargetType.Boss;

        public int HitCostEndurance => 1;

        /// <summary>
        /// The early return on IsDead means TriggerDeath runs only for the hit that brings HP down
        /// to the floor.
        /// </summary>
        public void OnDamage(IAttackDamage attackDamage)
        {
            if (IsDead)
                return;

            float weakPointMutiplier = 1;
            // An open weak point multiplies this hit and is consumed by it; for example, 100
            // damage with a multiplier of 1.5 becomes 150.
            if (WithWeakPoint)
            {
                weakPointMutiplier *= SingletonData.PlayerConfig.weakPointDamageMutiply;
                CostWeakPoint();
            }

            var attackValue = attackDamage.DamageValue * weakPointMutiplier;
            // HP is clamped between HpEdge and MaxHp and truncated to int, so it stops at the
            // floor rather than going below it; 1000 minus 150.5 gives 849.
            _hp.Value = (int)Mathf.Clamp(_hp.Value - attackValue, HpEdge, MaxHp);

            if (IsDead)
                TriggerDeath();

            // A weak point opened by this hit applies to the next one, because the multiplier was
            // already worked out above.
            if (attackDamage.CauseWeakPoint)
                CauseWeakPoint();

            // The popup shows the unclamped, truncated damage, even when the clamp removed less
            // HP.
            DamageNumberService.PopupDamageNumber((int)attackValue, attackDamage.HitPosition);
        }

        public bool IsActive => !IsDead;
        public IAttackTarget AttackTarget => this;

        public void OnPreAttackHit(PreAttackHitInfo preAttackHitInfo)
        {
        }

        public void HandleAttack(IAttackDamage damage)
        {
        }

        public string GetAttackerId => "Boss_PlantGiant";

        public AttackerType GetAttackerType => AttackerType.Enemy;

        public Transform GetTransform()
        {
            return transform;
        }

        public int HpUpperLimit => MaxHp;

        public bool Dead => IsDead;

        public int Hp
        {
            get => _hp.Value;
            set => _hp.Value = value;
        }

        /// <summary>
        /// Only old-style hurt boxes are handled, and damage is dealt only while the running skill
        /// is a Slap; it uses the slap's damage scaled by the zombie multiplier, plus the slap's
        /// power.
        /// </summary>
        public void OnAttack(IHurtBox hurtBox)
        {
            if (hurtBox is IHurtBoxOld h)
            {
                var hitTarget = h.GetDetector.Owner as IAttackTarget;
                if (_currentSkillCaster._skillSetting is Boss_PlantGiant_SkillSetting_Slap slap)
                {
                    var damage = new AttackDamage(this, transform.position, slap._damage * ZombieService.GetDamageMultiplier());
                    damage.SetAttackDamage(this, transform.position, slap._damage * ZombieService.GetDamageMultiplier(), slap._power);
                    // The hit effect sits one unit above the target, and points from the boss
                    // towards it.
                    var hitPosition = hitTarget.Position + new Vector3(0, 1, 0);
                    var hitDir = hitTarget.Position - transform.position;
                    damage.SetSubInfo(slap._atkEffectType, hitPosition, hitDir, hitTarget.Entity.transform);
                    hitTarget.OnDamage(damage);
                }
            }
        }

        public void OnRaycastHit(IHurtBox hurtBox, RaycastHit info)
        {
        }

        public bool WithWeakPoint { get; private set; }
        public void CostWeakPoint()
        {
            WithWeakPoint = false;
        }

        public void CauseWeakPoint()
        {
            WithWeakPoint = true;
        }

        #endregion

        /// <summary>
        /// Cooldowns fall by fixedDeltaTime, so this work has to run in FixedUpdate; nothing
        /// happens before init, outside battle or after death.
        /// </summary>
        private void FixedUpdate()
        {
            if (!_inited || !_battleActive)
                return;

            if (Dead)
                return;

            OnUpdate_CheckStage();

            OnUpdate_BossSkillAI();
        }

        private void OnUpdate_BossSkillAI()
        {
            // Cooldowns tick every step, even while a skill is running.
            _currentStage.OnUpdate_SkillCDs();

            if (_currentSkillCaster != null)
            {
                _currentSkillCaster.UpdateSkillCasting();
                debug_isFindingSkill = false;
                return;
            }

            debug_isFindingSkill = true;

            // StartSkill puts the caster on cooldown before GetDirector is called, and for a
            // Smash, GetDirector also chooses which smash setting to play.
            if (_currentStage.OnUpdate_CastSkill(transform, out var skill))
            {
                _currentSkillCaster = skill;
                skill.StartSkill();
                skill._skillSetting.GetDirector().Play();
            }
        }

        public void InitBossStage(int stage)
        {
            var type = _bossTypes[stage];
            _currentBossType = type;
            var initHp = type._initHp;
            var maxHp = type._maxHp;

            // The starting HP is scaled by the zombie HP multiplier; an init HP of 1000 with
            // multiplier 1.5 gives 1500.
            _hp.Value = (int)(initHp * ZombieService.GetHpMultiplier());

            // Every HP change sets the bar to HP divided by MaxHp; the subscription is cancelled
            // when the object is destroyed.
            _hp.ForEachAsync(x =>
            {
                _hpBar.SetValue((float)x / (float)MaxHp);
            }, cancellationToken: gameObject.GetCancellationTokenOnDestroy());

            _inited = true;

            BossBattleInit(type.useSkillBundleIndex);
        }

        /// <summary>
        /// Death is reaching the scaled floor, not zero: a bottom limit of 100 with multiplier 1.5
        /// gives an edge of 150.
        /// </summary>
        private bool IsDead => _hp.Value <= HpEdge;
        private int MaxHp => (int)(_currentBossType._maxHp * ZombieService.GetHpMultiplier());
        private float HpEdge => _currentBossType._hpBotLimit * ZombieService.GetHpMultiplier();

        List<string> t = new List<string>();
        #region Behavior Area
        /// <summary>
        /// The stage chosen here creates its SkillCasters, and clearing the current caster lets
        /// FixedUpdate pick a skill on its next step.
        /// </summary>
        public void BossBattleInit(int bundleIndex)
        {
            _stages[bundleIndex].Init(bundleIndex);
            _currentStage = _stages[bundleIndex];

            foreach (var item in hitBoxs)
            {
                item.gameObject.SetActive(true);
            }

            _battleActive = true;
            _currentSkillCaster = null;

            foreach (var item in _attackBoxs)
            {
                item.SetDetectorUser(this);
            }
            _animator.CrossFade("AnimClip_boss_plantGiant_idle", 0.1f);
        }

        private void OnUpdate_CheckStage()
        {
        }

        #region BossSkill
        /// <summary>
        /// Both methods act on the running caster; SkillEnd clears it so the next step can choose a
        /// new skill.
        /// </summary>
        public void SkillAttack()
        {
            _currentSkillCaster._skillSetting.ApplyAttack(this);
        }

        public void SkillEnd()
        {
            _currentSkillCaster._skillSetting.SkillEnd();
            _currentSkillCaster = null;
        }
        #endregion

        /// <summary>
        /// Filled through AddVenomPool; objects without the pool component are ignored.
        /// </summary>
        List<AreaBehaviour_VenomPool> list_pools = new List<AreaBehaviour_VenomPool>();

        public void AddVenomPool(GameObject poolObj)
        {
            if (poolObj.TryGetComponent<AreaBehaviour_VenomPool>(out AreaBehaviour_VenomPool pool))
            {
                list_pools.Add(pool);
            }
        }

        /// <summary>
        /// Each registered pool exits its players and shrinks away, and the list keeps its entries.
        /// </summary>
        public void ClearVenomPool()
        {
            foreach (var pool in list_pools)
            {
                pool.Disable();
            }
        }
        #endregion

        /// <summary>
        /// Hit boxes are turned off so no further damage arrives, and the death clip blends on
        /// layer 0 using the stage type's fade time.
        /// </summary>
        private void TriggerDeath()
        {
            if (_currentSkillCaster != null)
            {
                _currentSkillCaster.Stop();
            }
            
            ClearVenomPool();

            foreach (var item in hitBoxs)
            {
                item.gameObject.SetActive(false);
            }
            var deathAnim = _currentBossType._deathAnim;
            _animator.CrossFade(deathAnim, _currentBossType._deathCrossFade, 0);

            var passTaskId = _currentBossType._deathPassTaskId;
            // The quest task is completed only when the stage type names one.
            if (!string.IsNullOrEmpty(passTaskId))
            {
                StorylineService.SetTaskState(_currentBossType._deathPassQuestId, passTaskId, QuestState.Completed);
            }
        }
        #region GIZMO

        private void OnDrawGizmos()
        {
            if (!_debugDrawGizmo)
                return;
            foreach (var item in _fanSets)
            {
                // The fan direction starts behind the boss, from its negative forward, and is
                // turned about the up axis by the set's angle offset.
                var angleOffsetDir = Quaternion.AngleAxis(item.angleOffset, Vector3.up) * (-transform.forward); // 調整背面方向
                FanSet.DrawWireSemicircle(transform.position + item.posOffset, angleOffsetDir, item.minRadius, item.maxRadius, item.angle, Vector3.up);
            }
        }
        #endregion

        public void ActiveBoss()
        {
            InitBossStage(0);
        }

        public void PlayAnim(string animName)
        {
            _animator.CrossFade(animName, 0.1f);
        }

        [SerializeField] bool _debugDrawGizmo;

        /// <summary>
        /// Indexed by the stage type's useSkillBundleIndex in BossBattleInit.
        /// </summary>
        [SerializeField] BossStage[] _stages;
        /// <summary>
        /// True on steps with no running skill, while a new one is being looked for.
        /// </summary>
        public bool debug_isFindingSkill;

        private bool _inited;
        private bool _battleActive;
        SkillCaster _currentSkillCaster;
        BossStage _currentStage;
        PlantGiantBossStage _currentBossType;
    }

    /// <summary>
    /// Groups skill bundles for one phase; both update methods do nothing until Init has built the
    /// casters.
    /// </summary>
    [Serializable]
    public class BossStage
    {
        [SerializeField] BossSkillBundle_PlantGiant[] _skillBundles;
        bool _inited;
        bool Inited => _inited;
        bool CanUpdate => Inited;

        public void Init(int index)
        {
            foreach (var item in _skillBundles)
            {
                item.Init();
            }
            _inited = true;
        }

        public void OnUpdate_SkillCDs()
        {
            if (!Inited)
                return;
            foreach (var bundle in _skillBundles)
            {
                bundle.UpdateCD();
            }
        }

        /// <summary>
        /// Bundles are checked in array order, so an earlier bundle that qualifies always wins over
        /// later ones.
        /// </summary>
        public bool OnUpdate_CastSkill(Transform user, out SkillCaster skillCaster)
        {
            skillCaster = null;

            if (!CanUpdate) return false;

            for (int i = 0; i < _skillBundles.Length; i++)
            {
                var checkBundle = _skillBundles[i];
                if (!checkBundle.CanCastSkill(user))
                    continue;
                skillCaster = checkBundle.GetSkillCaster();
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Each distance range holds a minimum in x and a maximum in y, both inclusive; for example,
    /// with (3, 8) a main player at 5 units is inside.
    /// </summary>
    [Serializable]
    public class BossSkillBundle_PlantGiant
    {
        [SerializeField] string _bundleDes;
        [SerializeField] Vector2 _mainPlayerDis;
        [SerializeField] Vector2 _partnerPlayerDis;
        [SerializeField] ConditionType _conditionType;
        [SerializeReference]
        [SerializeField] IBossSkillSetting[] _skills;

        /// <summary>
        /// Built by Init from _skills, one caster per setting, and not serialized.
        /// </summary>
        [NonSerialized, HideInInspector]
        public SkillCaster[] _skillCaster;

        public void Init()
        {
            _skillCaster = new SkillCaster[_skills.Length];
            for (int i = 0; i < _skills.Length; i++)
            {
                _skillCaster[i] = new SkillCaster(_skills[i]);
            }
        }

        public void UpdateCD()
        {
            if (_skillCaster == null)
                return;
            foreach (var item in _skillCaster)
            {
                item.UpdateCD();
            }
        }

        public bool CanCastSkill(Transform user)
        {
            var mp = CharacterService.GetMainPlayer();
            // With no main player, no bundle can cast.
            if (mp == null)
                return false;

            var pp = CharacterService.GetPartnerPlayer();

            var dis1 = Vector3.Distance(mp.Position, user.position);
            bool mpInArea = dis1 >= _mainPlayerDis.x && dis1 <= _mainPlayerDis.y;

            bool ppInArea = false;
            if (pp != null)
            {
                var dis2 = Vector3.Distance(pp.Position, user.position);
                ppInArea = dis2 >= _partnerPlayerDis.x && dis2 <= _partnerPlayerDis.y;
            }

            // Both needs both players inside their ranges, so it always fails without a partner,
            // while Any passes on the main player alone.
            var condition = _conditionType == ConditionType.Any ? mpInArea || ppInArea : mpInArea && ppInArea;

            if (!condition) return false;

            for (int i = 0; i < _skillCaster.Length; i++)
            {
                if (_skillCaster[i].CanUseSkill())
                    return true;
            }
            return false;
        }

        public SkillCaster GetSkillCaster()
        {
            // Picks one ready caster at random; the integer Random.Range excludes its max, so any
            // index is valid, and CanCastSkill having passed in the same step means at least one
            // caster is ready.
            var casters = _skillCaster.Where(x => x.CanUseSkill()).ToArray();
            return casters[UnityEngine.Random.Range(0, casters.Length)];
        }

        public enum ConditionType
        {
            Both,
            Any
        }
    }

    /// <summary>
    /// Pairs a skill setting with its cooldown; cd starts at 0, so each skill is ready at once.
    /// </summary>
    [Serializable]
    public class SkillCaster
    {

        float cd;
        public IBossSkillSetting _skillSetting;

        public SkillCaster(IBossSkillSetting skillSetting)
        {
            this._skillSetting = skillSetting;
        }

        public void UpdateCD()
        {
            if (cd > 0)
            {
                cd = cd - Time.fixedDeltaTime;

                // Clamping to exactly 0 is what lets CanUseSkill compare with equality; a SkillCD
                // of 3 takes 150 steps at a fixed step of 0.02.
                if (cd <= 0)
                {
                    cd = 0;
                }
            }
        }

        public bool CanUseSkill()
        {
            return cd == 0;
        }
        public void StartSkill()
        {
            cd = _skillSetting.SkillCD;
        }

        public void UpdateSkillCasting()
        {
            _skillSetting.OnUpdate_SkillCasting();
        }

        /// <summary>
        /// Vine summons use StopImmediately instead of the normal Stop.
        /// </summary>
        public void Stop()
        {
            if (_skillSetting is Boss_PlantGiant_SkillSetting_SommonVine vineSetting)
            {
                vineSetting.StopImmediately();
            }
            else
            {
                _skillSetting.Stop();
            }
        }
    }

    [Serializable]
    public abstract class BossSkillSettingBase : IBossSkillSetting
    {
        /// <summary>
        /// Cooldown in seconds, copied into the caster by StartSkill.
        /// </summary>
        [SerializeField] int _cd;
        [SerializeField] protected PlayableDirector _director;
        public int SkillCD => _cd;

        public virtual PlayableDirector GetDirector()
        {
            return _director;
        }

        public virtual void OnUpdate_SkillCasting()
        {
        }

        public virtual void ApplyAttack(IAttacker atker)
        {

        }

        public virtual void SkillEnd()
        {
        }

        public virtual void Stop()
        {
            _director.Stop();
        }

        /// <summary>
        /// One static buffer shared by every setting, so a single overlap query collects at most 32
        /// colliders.
        /// </summary>
        protected static Collider[] _tempCollider = new Collider[32];
    }

    /// <summary>
    /// Slams at one of several preset spots, each with its own timeline; the spot is chosen again
    /// every time the director is requested.
    /// </summary>
    [Serializable]
    public class Boss_PlantGiant_SkillSetting_Smash : BossSkillSettingBase
    {
        [SerializeField] SmashSetting[] _settings;
        [SerializeField] float _radius;
        [SerializeField] int _stunTime = -1;
        [SerializeField] LayerMask _targetLayers;
        [SerializeField] AttackEffectType _atkEffectType;
        [SerializeField] float _damage;
        [SerializeField] float _pushBackForce;

        SmashSetting _currentSmashSetting;

        public override PlayableDirector GetDirector()
        {
            PickSmashSetting();
            return _director;
        }

        private void PickSmashSetting()
        {
            var mp = CharacterService.GetMainPlayer().GetTransform().position;

            var partner = CharacterService.GetPartnerPlayer();
            // Without a partner, the main player's position is used for both distances.
            var pp = partner != null ? partner.Position : mp;

            var setting = _settings.FirstOrDefault();
            float minDis = float.PositiveInfinity;

            foreach (var item in _settings)
            {
                var pos = item._center.position;
                var dis1 = Vector3.Distance(pos, mp);
                var dis2 = Vector3.Distance(pos, pp);

                // Each spot's distance is its nearer player; the spot with the smallest one is
                // kept, so a spot 2 units from the partner beats one 4 units from the main player.
                var dis = dis1 < dis2 ? dis1 : dis2;

                if (dis < minDis)
                {
                    minDis = dis;
                    setting = item;
                }
            }

            _currentSmashSetting = setting;

            // The base _director is replaced, so Play and Stop act on the chosen spot's timeline.
            _director = _currentSmashSetting._director;
            // The marker is scaled to the slam diameter; a radius of 3 gives 6 by 6.
            _currentSmashSetting._center.transform.localScale = new Vector3(_radius * 2, _radius * 2, 1);

        }

        public override void ApplyAttack(IAttacker atker)
        {
            TriggerAtk(atker);
        }

        private void TriggerAtk(IAttacker atker)
        {
            //在此執行擊中目標邏輯
            Vector3 nowTransform = _currentSmashSetting._center.position;

            CameraService.CameraShake_Crit();

            // Hits every collider on the target layers within _radius of the chosen spot, up to
            // the buffer size.
            var getCount = Physics.OverlapSphereNonAlloc(nowTransform, _radius, _tempCollider, _targetLayers);
            if (getCount > 0)
            {
                for (int i = 0; i < getCount; i++)
                {
                    if (!_tempCollider[i].TryGetComponent(out IHurtBox hurtBox))
                        continue;

                    //不要打自己
                    IAttackTarget target = null;
                    if (hurtBox is IHurtBoxOld h)
                    {
                        var owner = h.GetDetector.Owner;
                        // Old-style hurt boxes owned by the attacking object itself are skipped.
                        if ((owner as MonoBehaviour)?.gameObject == atker.Entity)
                            continue;
                        target = owner as IAttackTarget;
                    }
                    else
                    {
                        target = hurtBox.Owner as IAttackTarget;
                    }

                    if (target is IAttackTarget tg)
                    {
                        var pos = atker.Entity.transform.position;
                        var buff = BuffService.GetBuffInstance("Stun") as CharacterBuffBase;

                        // A _stunTime of -1 keeps the stun buff's own duration.
                        if (_stunTime >= 0)
                            buff.remainTime = _stunTime;

                        var damage = new AttackDamage(atker, pos, _damage * ZombieService.GetDamageMultiplier());
                        damage.WithBuff(buff);
                        damage.SetAttackDamage(atker, pos, _damage * ZombieService.GetDamageMultiplier(), _pushBackForce);
                        var hitPosition = tg.Position + new Vector3(0, 1, 0);
                        var hitDir = tg.Position - pos;
                        damage.SetSubInfo(_atkEffectType, hitPosition, hitDir, tg.Entity.transform);
                        tg.OnDamage(damage);
                    }
                }
            }
        }

        /// <summary>
        /// Hides every spot marker, not only the chosen one, before stopping the timeline.
        /// </summary>
        public override void Stop()
        {
            foreach (var item in _settings)
            {
                item._center.gameObject.SetActive(false);
            }
            base.Stop();
        }

        /// <summary>
        /// A spot position together with the timeline played when that spot is chosen.
        /// </summary>
        [Serializable]
        public class SmashSetting
        {
            public Transform _center;
            public PlayableDirector _director;
        }
    }
}
