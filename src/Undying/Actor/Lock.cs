/*
 * Drives a lockable or repairable interaction point. Its locked state lives in lockActor.unlocked
 * from the base behaviour, and one worker at a time holds it through PlayerJoin and PlayerExit.
 * Unlock sets that state, raises the C# event and the UnityEvent, then plays the open timeline,
 * while OnBind restores an already unlocked state by jumping that timeline to its end. The unlock
 * requirements come either from the legacy serialized fields or from unlockItem, depending on
 * useNewConfig. A separate opening performance binds the model's Animator to a timeline;
 * BindingAnimationTrack, run from Start and callable later, does nothing until BindingTimeline has
 * supplied a TimelineAsset.
 */
using System;
using System.Collections.Generic;
using Undying.Interaction;
using Undying.Service;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Object = UnityEngine.Object;

namespace Undying.Actor
{
    public class Lock : LockBehaviour, IInteractTarget, ILock, IWorkTarget,IProgressReader,IInteractEffectReceiver,IStudyTarget,IMinimapActor,IOpeningPerformance
    {
        /// <summary>
        /// Legacy cost flag, read only while useNewConfig is off; OnValidate keeps it from being
        /// set together with willCostEndurance.
        /// </summary>
        [SerializeField]
        private bool willCostItemCount = true;
        public bool MinimapProxyActive => !Unlocked;

        /// <summary>
        /// The one player currently unlocking; Unlocking is true exactly while this is non-null.
        /// </summary>
        private IWorker Worker;
        private float progress;

        public Transform StudyAnchor
        {
            get
            {
                // Uses Unity's object truthiness, so a missing or destroyed anchor both fall back
                // to the lock's own transform.
                if (!studyAnchor)
                    return transform;
                return studyAnchor;
            }
        }
        public bool IsTwoPersonLock => false;
        public float UnLockTimeInMin => unlockTime;
        /// <summary>
        /// Only single-person unlocking is supported: a helper joining throws. A normal join
        /// overwrites Worker and fires onInteractStart.
        /// </summary>
        public void PlayerJoin(IWorker player, bool isHelp)
        {
            if (isHelp)
                throw new Exception("这种锁只能单人开");
            Worker = player;
            OnInteractStart();
        }
        public void PlayerExit(IWorker player)
        {
            // An exit from anyone other than the current worker is ignored, so it cannot end
            // another player's session.
            if (Worker != player) {
                Debug.LogWarning("正在工作的不是此玩家");
                return;
            }
            Worker = null;
        }

        private List<string> InteractIdList
        {
            get
            {
                return new List<string>() {"InteractData_Repair_BrokenRamp" ,
                "InteractData_Repair_PowerController",
                "InteractData_Open_HardLidTrashbin",
                "InteractData_Open_JammedDoor",
                "InteractData_Unlock_LockedSuitcase",
                "InteractData_Unlock_LockedDoor",
                "InteractData_Unlock_RvLockedDoor",
                "InteractData_Unlock_LockedStorageBox",
                "InteractData_Unlock_LockedToolKit",
                "InteractData_Unlock_LockedFireHoseBox",
                "InteractData_Unlock_LockedCabinet",
                "InteractData_Unlock_LockedDrawer",
                "InteractData_Refule_Forklift" };
            }
        }
        public GameObject GameObject => gameObject;

        public bool IsFix
        {
            get
            {
                // True only for the broken-ramp repair id, which is also the default of
                // interactId.
                return InteractId == "InteractData_Repair_BrokenRamp";
            }
        }
        public bool Available
        {
            get
            {
                // A lock not yet bound to a lockActor is neither available nor unlocked.
                if (lockActor == null)
                    return false;
                return !Unlocked;
            }
        }

        public event System.Action OnUnLock;

        public float InteractDistance => 10f;

        /// <summary>
        /// Group requirements exist only in the new config; in legacy mode this is always false.
        /// </summary>
        public bool NeedItemIsGroup => useNewConfig && unlockItem.isGroup;
        public int Priority => 0;
        public bool Unlocked
        {
            get
            {
                if (lockActor == null)
                    return false;
                return lockActor.unlocked;
            }
        }
        public bool JustUnlocked { get; private set; }
        public float UnlockCostItemEndurance
        {
            get
            {
                // Legacy mode uses the 0–100 slider value below; the new config uses the endurance
                // from unlockItem.
                if (!useNewConfig)
                    return unlockCostEndurance;
                return unlockItem.Endurance;
            }
        }
        /// <summary>
        /// Legacy item id, read and written through UnlockNeedItemIdOrGroupId only while
        /// useNewConfig is off.
        /// </summary>
        [SerializeField]
        private string unlockNeedItemId = string.Empty;
        /// <summary>
        /// In the new config the getter returns groupId for a group item and ItemId otherwise,
        /// matching what the setter writes.
        /// </summary>
        public string UnlockNeedItemIdOrGroupId
        {
            get
            {
                if (!useNewConfig)
                    return unlockNeedItemId;
                return unlockItem.isGroup ? unlockItem.groupId : unlockItem.ItemId;
            }
            // Writes to the field the getter currently reads, chosen by useNewConfig and isGroup,
            // so flipping either flag afterwards changes which stored value is seen.
            set
            {
                if (useNewConfig)
                {
                    if (unlockItem.isGroup)
                        unlockItem.groupId = value;
                    else
                        unlockItem.ItemId = value;
                }
                else
                    unlockNeedItemId = value;
            }
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            target = default;
            // Runtime type test: succeeds when this Lock is a T, for example TryCast<ILock>, and
            // leaves target null otherwise.
            if (this is T v)
            {
                target = v;
                return true;
            }
            return false;
        }

        public bool WillCostItemCount
        {
            get
            {
                if (!useNewConfig)
                    return willCostItemCount;
                // In the new config, item count is consumed only for SingleMultiplyCount and
                // endurance only for SingleByEndurance, so at most one of the two cost properties
                // is true there.
                return unlockItem.needType == ItemNeedType.SingleMultiplyCount;
            }
        }
        [SerializeField]
        private int unlockCostItemCount = 1;
        public int UnlockCostItemCount
        {
            get
            {
                if (!useNewConfig)
                    return unlockCostItemCount;
                return unlockItem.Count;
            }
        }
        [SerializeField]
        [Range(0, 100)]
        private float unlockCostEndurance = 100;
        public bool WillCostItemEndurance
        {
            get
            {
                if (!useNewConfig)
                    return willCostEndurance;
                return unlockItem.needType == ItemNeedType.SingleByEndurance;
            }
        }
        /// <summary>
        /// Switches every requirement property between the legacy fields and unlockItem.
        /// </summary>
        [SerializeField]
        private bool
        useNewConfig;
        [SerializeField]
        private ItemDescription
            unlockItem;
        [SerializeField]
        private string titleTerm = "Locked Door";
        [SerializeField]
        private bool willCostEndurance;
        [SerializeField]
        private bool codyCanUnlock = true;
        [SerializeField]
        private float unlockTime = 5f;
        public bool Unlocking => Worker != null;
        public string InteractId => interactId;
        [SerializeField]
        private string interactId = "InteractData_Repair_BrokenRamp";

        public bool CodyCanUnlock => codyCanUnlock;

        public GameObject LockedContent { get; private set; }

        private void Awake()
        {
            // Reset on each load, so JustUnlocked becomes true only after Unlock runs in this
            // object's lifetime.
            JustUnlocked = false;
        }

        private void Start(){
            BindingAnimationTrack();
        }

        /// <summary>
        /// When the bound state is already unlocked, the open timeline jumps to its end so the lock
        /// appears open without replaying; onBindEvent fires either way.
        /// </summary>
        protected override void OnBind()
        {
            if (lockActor.unlocked)
            {
                SetOpenState(true);
            }
            onBindEvent?.Invoke();
        }

        public Vector3 GetPlayerActionPosition()
        {
            if (playerAnchor != null) {
                return playerAnchor.position;
            }
            return transform.position;
        }

        public void SetLockedContent(GameObject content)
        {
            LockedContent = content;
        }

        [SerializeField]
        private UnityEngine.Playables.PlayableDirector openAnimation;
        [SerializeField]
        private UnityEngine.Playables.PlayableDirector interactAnimation;

        /// <summary>
        /// With jumpToEnd, the director's time is set to the asset duration so its final frame
        /// shows at once; without a director or asset nothing happens.
        /// </summary>
        private void SetOpenState(bool jumpToEnd)
        {
            if (openAnimation != null && openAnimation.playableAsset != null)
            {
                openAnimation.Play();
                if (jumpToEnd)
                    openAnimation.time = openAnimation.playableAsset.duration;
            }
        }

        public UnlockAnimationType AnimationType => unlockAnimationType;
        [SerializeField]
        private UnlockAnimationType unlockAnimationType;
        /// <summary>
        /// Model pose captured by BindingAnimationTrack and restored by the opening-animation
        /// methods, so every run starts from the same pose.
        /// </summary>
        private Vector3 startPos;
        private Vector3 startScale;
        private Quaternion startRot;
        private TimelineAsset timeline;
        public string TitleTerm => titleTerm;

        [SerializeField] private Transform playerAnchor;
        [SerializeField] private Transform positivePlayerAnchor;
        [SerializeField] private Transform NegativePlayerAnchor;

        /// <summary>
        /// State is set before the events fire, so listeners already see Unlocked and JustUnlocked
        /// as true; the open timeline then plays from its start.
        /// </summary>
        public virtual void Unlock()
        {
            lockActor.unlocked = true;
            JustUnlocked = true;
            OnUnLock?.Invoke();
            onUnlockEvent?.Invoke();
            SetOpenState(false);
        }

        [SerializeField] private UnityEngine.Events.UnityEvent onBindEvent;
        [SerializeField]
        [UnityEngine.Serialization.FormerlySerializedAs("OnUnlockEvent")]
        private UnityEngine.Events.UnityEvent onUnlockEvent;
        [SerializeField]
        private UnityEngine.Events.UnityEvent onInteractStart;

        [SerializeField] private Transform studyAnchor;

        /// <summary>
        /// Uses the single playerAnchor when one is set; otherwise compares, for each side anchor,
        /// the dot of the direction to Anling with that anchor's backward vector. Standing directly
        /// behind the positive anchor gives positiveDot 1 and, facing the other side, negativeDot
        /// near -1, so the positive anchor is chosen.
        /// </summary>
        public Transform AnlingAnchor
        {
            get {

                if (playerAnchor == null && positivePlayerAnchor == null && NegativePlayerAnchor == null)
                {
                    return transform;
                }

                if (playerAnchor != null)
                {
                    return playerAnchor;
                }

                Vector3 anlingPos = CharacterService.GetAnling().GetTransform().position;

                float positiveDot = Vector3.Dot((anlingPos - positivePlayerAnchor.position).normalized, -positivePlayerAnchor.forward.normalized);
                float negativeDot = Vector3.Dot((anlingPos - NegativePlayerAnchor.position).normalized, -NegativePlayerAnchor.forward.normalized);

                if (positiveDot > negativeDot)
                {
                    return positivePlayerAnchor;
                }else{
                    return NegativePlayerAnchor;
                }
              
            }
        }

        public Transform GetPlayerAnchor()
        {
            return playerAnchor;
        }
        /// <summary>
        /// Same selection as AnlingAnchor, measured from Cody's position (Anling's when Cody is not in
        /// the level).
        /// </summary>
        public Transform CodyAnchor
        {
            get {

                if (playerAnchor == null && positivePlayerAnchor == null && NegativePlayerAnchor == null)
                {
                    return transform;
                }

                if (playerAnchor != null)
                {
                    return playerAnchor;
                }

                Vector3 codyPos = (CharacterService.GetCody() ?? CharacterService.GetAnling()).GetTransform().position;

                float positiveDot = Vector3.Dot((codyPos - positivePlayerAnchor.position).normalized,-positivePlayerAnchor.forward.normalized);
                float negativeDot = Vector3.Dot((codyPos - NegativePlayerAnchor.position).normalized, -NegativePlayerAnchor.forward.normalized);

                if (positiveDot > negativeDot)
                {
                    return positivePlayerAnchor;
                }else{
                    return NegativePlayerAnchor;
                }
            }
        }
        /// <summary>
        /// Clears the state and JustUnlocked but leaves the open timeline and its pose as they are.
        /// </summary>
        public void Relock()
        {
            lockActor.unlocked = false;
            JustUnlocked = false;
        }

        [SerializeField]
        private GameObject Model;
        private Animator _animator;
        public float _Progress { get; set; }

        /// <summary>
        /// Explicit interface member, reachable only through IInteractEffectReceiver; without an
        /// effect controller it only logs.
        /// </summary>
        void IInteractEffectReceiver.InteractEffectReceive(InteractEffectType type)
        {
            if (interactEffectCtrl == null) {
                Debug.Log($"{gameObject.name},Did not Assign Interact Effect Ctrl");
                return;
            }
            interactEffectCtrl.PlayInteractEffect(type);
        }
        
        [Header("InteractEffect")]
        [SerializeField]
        private InteractEffectCtrl interactEffectCtrl;

        /// <summary>
        /// Editor-time rule: when both legacy cost flags are on, item count wins and endurance is
        /// cleared.
        /// </summary>
        private void OnValidate()
        {
            if (willCostItemCount && willCostEndurance)
            {
                willCostItemCount = true;
                willCostEndurance = false;
            }
        }

        public string GetDialogTitle()
        {
            return Language.GetTheTranslation(TitleTerm);
        }

        public bool GetJustUnlock()
        {
            return JustUnlocked;
        }

        /// <summary>
        /// The opening performance uses interactAnimation, a separate director from openAnimation,
        /// which Unlock and OnBind play.
        /// </summary>
        public UnityEngine.Playables.PlayableDirector openingAnimate {
            get => interactAnimation;
            set => interactAnimation = value;
        }
        public Transform model
        {
            get
            {
                if (!Model)
                    return null;
                return Model.transform;
            }
        }
        public bool NeedAnimation => true;

        /// <summary>
        /// Turns on root motion and resets the model to its captured pose before playing, so
        /// repeated plays start from the same place.
        /// </summary>
        public void PlayOpeningAnimation()
        {
            if (openingAnimate!=null && model!=null && timeline!=null)
            {
                _animator.applyRootMotion = true;
                model.localPosition = startPos;
                model.localRotation = startRot;
                model.localScale = startScale;
                openingAnimate.Play();
            }
        }
        /// <summary>
        /// Stops the performance, turns root motion off and restores the captured pose, so no
        /// motion from the timeline stays on the model.
        /// </summary>
        public void StopPlayOpeningAnimation()
        {
            if (openingAnimate!=null && model!=null && timeline!=null)
            {
                openingAnimate.Stop();
                _animator.applyRootMotion = false;
                model.localPosition = startPos;
                model.localRotation = startRot;
                model.localScale = startScale;
                    
            }
        }

        /// <summary>
        /// Only reports a missing Model; it does not assign one.
        /// </summary>
        public void SetModel()
        {
            if (Model==null)
            {
                UnityEngine.Debug.Log($"<color=#FF0000>Model实例为空，请手动设置交互点对应的模型,交互点名称为{gameObject.name}</color>");
            }
        }
        public void BindingTimeline(object timeline)
        {
            // The as cast leaves timeline null for any argument that is not a TimelineAsset, which
            // disables binding and both opening-animation methods.
            this.timeline = timeline as TimelineAsset;
        }
        public void BindingAnimationTrack()
        {
            if (Model==null || timeline ==null)
            {
                return;
            }
            // Reuses an existing Animator or adds one, so the binding below always has a target.
            if (model.GetComponent<Animator>()==null)
            {
                _animator = model.gameObject.AddComponent<Animator>();
            }
            else
            {
                _animator = model.GetComponent<Animator>();
            }
            startPos = model.localPosition;
            startRot = model.localRotation;
            startScale = model.localScale;
            openingAnimate.playableAsset = timeline;
            if (timeline==null)
            {
                UnityEngine.Debug.Log($"这个交互点的model没有添加到配置文件里，model名字为：{model.name}");
                return;
            }
            foreach (var playableBinding in openingAnimate.playableAsset.outputs)
            {
                // The output stream named "Opening" is bound to the model's Animator, so that
                // track animates this lock's model.
                if (playableBinding.streamName == "Opening")
                {
                    
                    openingAnimate.SetGenericBinding(playableBinding.sourceObject,_animator);
                }
                
                // Every control clip's source-object reference is resolved to the model's
                // GameObject, so control clips act on this lock's model.
                if (playableBinding.sourceObject is ControlTrack controlTrack)
                {
                    foreach (var timelineClip in controlTrack.GetClips())
                    {
                        if (timelineClip.asset is ControlPlayableAsset controlPlayableAsset)
                            openingAnimate.SetReferenceValue(controlPlayableAsset.sourceGameObject.exposedName,
                                model.gameObject);
                    }

                    
                }
            }
        }

        /// <summary>
        /// Prefers the behaviour tree's "LockedGameObject" variable when a BehaviorTreeAuthoring
        /// component exists and the variable is set; otherwise returns the content given to
        /// SetLockedContent.
        /// </summary>
        public GameObject GetLockedNode() {
            if (TryGetComponent(out BehaviorTreeAuthoring tree)) {
                GameObject obj = tree.GetGameObjectVariable("LockedGameObject");
                if (obj!=null) {
                    return obj;
                }else {
                    return LockedContent;
                }
            }
            return LockedContent;
        }

        public void OnInteractStart() {
            onInteractStart?.Invoke();
        }
    }
}
