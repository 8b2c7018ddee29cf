/*
 * Runs a breakable world object whose health moves it through a list of visual stages. Bind
 * attaches the saved DestroyableActor and turns each stage percentage into a health threshold. It
 * also wires the attack detector and the opening timeline, then calls flush_state to show the
 * matching stage. A hit goes OnDamage, OnUnderAttack, ReduceHp, then flush_state, which swaps
 * stage models, toggles the obstacle and detector objects, spawns the drop when health first
 * reaches zero and raises OnDurableValueChange. FullRepair clears the destroyed flag, so a later
 * fall to zero drops again.
 */
using System;
using Ludiq;
using Sirenix.OdinInspector;
using Undying.Actor;
using Undying.Interaction;
using Undying.Service;
using UnityEngine.Timeline;
using UnityEngine.Rendering;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Undying
{
    public class DestroyableActorBehaviour : MonoActorBehaviour<DestroyableActor>, ICustomizeAttackedSound, ISightTarget, IDurableSource, IInteractTarget, IMinimapActor, IAttackTarget, IExistable, IDestructible, IOpeningPerformance, IHurtBoxOwner
    {
        /// <summary>
        /// Read back through AttackTargetType, so each placed object can report its own target type
        /// from the inspector.
        /// </summary>
        [SerializeField] private AttackTargetType _attackTargetType = AttackTargetType.DestroyableActor;

        public string SoundEventName => soundEventName;


        private SearchTargetController searchTargetController;

        /// <summary>
        /// Built on first read from soundRadius and the position at that moment, then reused for
        /// the object's lifetime; hatred is switched off right after creation.
        /// </summary>
        public SearchTargetController SearchTargetController
        {
            get
            {
                if (searchTargetController == null)
                {
                    searchTargetController = GameSpawn.CreateSoundTarget_AppointSearchType(soundRadius, transform.position, transform, SearchDetectorUserType.Unknown);
                    searchTargetController.EnableHatred(false);
                }
                return searchTargetController;
            }
        }

        /// <summary>
        /// _actor must be set first, because init_state and flush_state read _actor._currHp.
        /// InitActor already runs init_state once. Model is only assigned by flush_state or
        /// SetModel, so the first BindingAnimationTrack pass can return early. The second
        /// init_state then finds the model that flush_state picked. The plain flush_state call here
        /// always raises OnDurableValueChange.
        /// </summary>
        public override void Bind(DestroyableActor actor)
        {
            _actor = actor;
            InitActor();
            flush_state();
            init_state();
        }
        /// <summary>
        /// A fresh actor starts at full health and not destroyed, so the first flush_state shows
        /// the stage that matches _maxHp.
        /// </summary>
        public override DestroyableActor Get_NewActor()
        {
            DestroyableActor act = new DestroyableActor
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                _destroy = false,
                _currHp = _maxHp,
            };
            return act;
        }
        public bool MinimapProxyActive => gameObject.activeSelf;
        public Transform HeadTransform => transform;
        public Transform FootTransform => transform;
        public AttackTargetType AttackTargetType => _attackTargetType;
        public int HitCostEndurance => 1;


        /// <summary>
        /// One visual stage. _percent is a percentage of _maxHp that init_state turns into the
        /// absolute threshold _tempRatio; the flags decide what the active stage switches on.
        /// </summary>
        [Serializable]
        public class DestroyStateDef
        {
            public int _percent;
            public Transform _model;
            public bool _targetFlag;
            public bool _obstacleFlag;
            public bool _iconFlag;
            [HideInInspector]
            public float _tempRatio;
        }


        private Vector3 startPos;
        private Vector3 startScale;
        private Quaternion startRot;
        
        /// <summary>
        /// Used only when the search controller is first created, so changing it later has no
        /// effect on an existing controller.
        /// </summary>
        [Header("受击声音被检测范围")]
        [SerializeField] float soundRadius = 3f;
        private TimelineAsset timeline;

        private Animator _animator;

        public DropType dt;

        [SerializeField] private float destroyExp = 0.0f;

        [Header("受击声音")]
        [SerializeField] private string soundEventName;

        [Header("Drop")]
        public DropData _dropData;
        [SerializeField] private Transform dropPoint;

        [Header("State")]
        public DestroyStateDef[] _stateDefs;
        public float _maxHp;
        public Transform _obstacle;
        public Detector _target;

        private string _tempName;

        /// <summary>
        /// Set by OnDestroy to record that the object was destroyed and whether it was active at
        /// that moment.
        /// </summary>
        protected bool _tempActiveFlag;
        protected bool _tempDestroyFlag;
        
        /// <summary>
        /// The damage service applies the shared effects first. OnUnderAttack then lowers this
        /// object's health and refreshes its stage. The opening timeline is restarted last, so
        /// every hit replays it.
        /// </summary>
        public void OnDamage(IAttackDamage attackDamage)
        {
            DamageService.CommonOnDamage(attackDamage);
            
            var attacker = attackDamage.Attacker.Entity;
           
            OnUnderAttack(attacker, attackDamage.DamageValue);
            PlayOpeningAnimation();
        }
        
        
        public GameObject Entity => gameObject;
        public bool CanBeAttack => !Destructed;
        /// <summary>
        /// Compares against exactly zero. This holds after lethal damage because ReduceHp clamps
        /// any negative result to 0.
        /// </summary>
        public bool Destructed => GetHp() == 0;
        
        public float DestroyExp => destroyExp;
        public bool CanBeAttackWhenDestructed => true;

        [Header("动画")]
        [SerializeField] private PlayableDirector interactAnimation;
        /// <summary>
        /// The same PlayableDirector as the serialized interactAnimation, exposed under the
        /// performance interface's name.
        /// </summary>
        public PlayableDirector openingAnimate { 
            get => interactAnimation;
            set => interactAnimation = value;
        }

        private DestroyableActor _actor;

        private Transform animateModel;

        private int _currStateIndex;
        
        [Header("AttackDetector")]
        [SerializeField] private AttackDetector attackDetector;

        /// <summary>
        /// Mirrors Model, which is set by SetModel or by the active stage in flush_state.
        /// </summary>
        public Transform model
        {
            get
            {
                if (!Model) return null;
                return Model.transform;
            }
        }

        private GameObject Model;

        public bool NeedAnimation => true;

        /// <summary>
        /// Needs BindingAnimationTrack to have run first, since it captures _animator and the start
        /// pose. Each replay resets the model to that pose, so repeated hits start from rest. Root
        /// motion is enabled so the clip moves the model's transform.
        /// </summary>
        public void PlayOpeningAnimation()
        {
            if (openingAnimate != null && model != null && timeline != null )
            {
                _animator.applyRootMotion = true;
                
                model.localPosition = startPos;
                model.localRotation = startRot; 
                model.localScale = startScale;
                    
                openingAnimate.Play();
            }
               
        }
        
        /// <summary>
        /// Undoes PlayOpeningAnimation in reverse: root motion off, director stopped, then the
        /// captured pose restored so the model does not stay where the clip left it.
        /// </summary>
        public void StopPlayOpeningAnimation()
        {
            if (openingAnimate != null && model != null && timeline != null)
            {
                _animator.applyRootMotion = false;
                openingAnimate.Stop();
                
                model.localPosition = startPos;
                model.localRotation = startRot; 
                model.localScale = startScale;
            }
        }
        /// <summary>
        /// Falls back to the first stage's model only when no model has been chosen yet.
        /// </summary>
        public void SetModel()
        {
            if(Model ==null)
                Model = _stateDefs[0]._model.gameObject;
        }
        
        /// <summary>
        /// Anything that is not a TimelineAsset becomes null, and a null timeline turns
        /// PlayOpeningAnimation and StopPlayOpeningAnimation into no-ops.
        /// </summary>
        public void BindingTimeline(object timeline)
        {
            this.timeline = timeline as TimelineAsset;
        }
        
        public void BindingAnimationTrack()
        {
            if (model == null)
                return;
            
            if (openingAnimate == null)
                return;
            
                if (_stateDefs.Length > 0)
                {
                    // add Animator to model
                    if (model.GetComponent<Animator>() == null)
                    {
                        _animator = model.AddComponent<Animator>();
                    }
                    else
                    {
                        _animator = model.GetComponent<Animator>();
                    }
                    
                    // initialize localPState
                    startPos = model.localPosition;
                    startRot = model.localRotation;
                    startScale = model.localScale;
                    
                    
                    // initialize playableDirector
                    openingAnimate.playableAsset = timeline;

                    // The director's asset was already assigned above, so a null timeline also
                    // clears whatever asset the director held before.
                    if (timeline == null)
                    {
                        Debug.Log("这个交互点的model没有添加到配置文件里，model名字为：" + model.name);
                        return;
                    }

                        
                    // Rebinds the timeline to the current model. This lets one timeline asset
                    // drive whichever stage model is active.
                    foreach (var binding in openingAnimate.playableAsset.outputs)
                    {
                        if (binding.streamName == "Opening")
                        {
                            // Only the output named "Opening" drives the model's Animator; other
                            // outputs keep their existing bindings.
                            openingAnimate.SetGenericBinding(binding.sourceObject, _animator);
                        }

                        // Each control-track clip's exposed source object is resolved to the
                        // model, so the clip acts on this instance rather than on the asset's
                        // authoring object.
                        if (binding.sourceObject is ControlTrack controlTrack)
                        {
                            foreach (var clip in controlTrack.GetClips())
                            {
                                var playableAsset = clip.asset as ControlPlayableAsset;
                                openingAnimate.SetReferenceValue(playableAsset.sourceGameObject.exposedName, model.gameObject);
                            }
                        }
                    }
                }
        }

        public bool IsActive => true;
        
        public Vector3 Position => transform.position;


        private void Awake()
        {
        }

        /// <summary>
        /// The detector gets delegates rather than values, so it always reads the live health and
        /// max health.
        /// </summary>
        private void InitActor()
        {
            init_state();

            if (attackDetector != null)
            {
                attackDetector.Owner = this;
                attackDetector.GetCurrentHp = this.GetHp;
                attackDetector.GetMaxHp = this.GetMaxHp;
            }
        }
        
        /// <summary>
        /// Example: _percent 25 with _maxHp 200 gives a threshold of 0.25 * 200 = 50. The refresh
        /// passes init=true so loading an already destroyed object raises no change event.
        /// </summary>
        private void init_state()
        {
            for (int i = 0; i < _stateDefs.Length; i++)
            {
                DestroyStateDef stateDef = _stateDefs[i];;
                int data = stateDef._percent;
                float ratio = (float)data / 100;
                stateDef._tempRatio = ratio * _maxHp;
            }
            BindingAnimationTrack();
            flush_state(true);
        }

        /// <summary>
        /// Picks the stage with the lowest index whose threshold is at or above current health, so
        /// stages are expected in ascending threshold order. If none match, stage 0 is used.
        /// </summary>
        public void flush_state(bool init = false)
        {
            int stateIndex = 0;
            // Example: thresholds 0, 50, 100 with health 60 stop at index 2; with health 0 they
            // stop at index 0.
            for (int i = 0; i < _stateDefs.Length; i++)
            {
                DestroyStateDef stateDef = _stateDefs[i];
                if (_actor._currHp <= stateDef._tempRatio)
                {
                    stateIndex = i;
                    break;
                }
            }
            
            // Only the chosen stage applies the obstacle, detector and target flags. Every other
            // stage just has its model hidden. A chosen stage with no model keeps the previous
            // Model.
            _currStateIndex = stateIndex;
                
            for (int i = 0; i < _stateDefs.Length; i++)
            {
                if (_currStateIndex == i)
                {
                    DestroyStateDef stateDef = _stateDefs[i];
                    if (stateDef._model != null)
                    {
                        stateDef._model.gameObject.SetActive(true);
                        Model = stateDef._model.gameObject;
                    }
                    _obstacle.gameObject.SetActive(stateDef._obstacleFlag);
                    if (attackDetector != null) 
                    { 
                        // The attack detector follows _obstacleFlag, not _targetFlag, so a stage
                        // without an obstacle also stops receiving hits through it.
                        attackDetector.gameObject.SetActive(stateDef._obstacleFlag);
                    }
                    if (_target != null)
                    {
                        _target.SetDetectorActive(stateDef._targetFlag);
                    }
                }
                else
                {
                    DestroyStateDef stateDef = _stateDefs[i];
                    if (stateDef._model != null)
                    {
                        stateDef._model.gameObject.SetActive(false);
                    }
                }
            }
            
            // The drop fires only on the first refresh that sees zero health. _destroy is stored
            // on the saved actor, so later hits and reloads do not drop again. Without a
            // dropPoint, the drop appears 0.5 units above the object's origin.
            if (!_actor._destroy && _actor._currHp <= 0)
            {
                if( _dropData != null)
                {
                    var drop = DropController.CreateDropController(_dropData, dt);
                    if(dropPoint != null)
                        drop.TriggerDrop(dropPoint.transform.position);
                    else
                        drop.TriggerDrop(transform.position +new Vector3(0, 0.5f, 0));
                }

                _actor._destroy = true;
            }
            // The event is skipped only during an init refresh of an already destroyed object.
            // Every live refresh notifies listeners.
            if(!init || !_actor._destroy)
                OnDurableValueChange?.Invoke();
        }

        private void Start()
        {
            OnInit();
        }

        protected virtual void OnInit()
        {
        }

        protected virtual void OnDestroy()
        {
            _tempDestroyFlag = true;
            _tempActiveFlag = gameObject.activeSelf;
        }

        public void EnterSight()
        {
            //do nothing
        }

        public void ExitSight() 
        { 
            //do nothing
        }

        public virtual void OnTriggerEvent(string triggerType)
        {    
        }

        /// <summary>
        /// A negative sethp restores full health. Otherwise the value is capped: sethp 500 with
        /// _maxHp 300 gives 300. Clearing _destroy lets a later drop to zero spawn the drop again.
        /// </summary>
        public void FullRepair(int sethp)
        {
            if (sethp < 0)
            {
                _actor._currHp = _maxHp;
            }
            else
            {
                _actor._currHp = sethp > _maxHp ? _maxHp : sethp;
            }

            _actor._destroy = false;
            flush_state();
        }

        /// <summary>
        /// Example: health 10 and hp 25 gives -15, clamped to 0. This raises the event without
        /// changing the stage; OnUnderAttack follows with flush_state, which raises it again.
        /// </summary>
        public void ReduceHp(float hp)
        {
            _actor._currHp -=hp;
            if (_actor._currHp < 0)
            {
                _actor._currHp = 0;
            }
            OnDurableValueChange?.Invoke();
        }
        
        public event Action OnDurableValueChange;
        /// <summary>
        /// Fraction of full health, for example 30 / 120 = 0.25.
        /// </summary>
        public float DurableValue => _actor._currHp / _maxHp;
        public event Action<bool> OnManualShowDurable;
        public bool DurableValueDirty { get; set; }
        
        public void OnUnderAttack(GameObject attacker, float damage)
        {
            ReduceHp(damage);
            flush_state();   
        }

        private float GetHp()
        {
            return _actor._currHp;
        }
        
         private float GetMaxHp()
        {
            return _maxHp;
        }
         
        /// <summary>
        /// False until an actor is bound and again once health is exactly zero.
        /// </summary>
        public bool Available
        {
            get
            {
                if (_actor == null)
                    return false;
                return _actor._currHp != 0;
            }
        }

        public float InteractDistance => 10f;
        public int Priority => 0;
        
        public string GetDialogTitle()
        {
            return null;
        }
        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }
        /// <summary>
        /// Exposes no extra interfaces: always returns false with a null target.
        /// </summary>
        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            return false;
        }
    }
}
