/*
 * Runs a broken car that can be gathered from, attacked and studied, all sharing one Endurance
 * counter in the bound BrokenCar. Bind must run before most members, since nearly every property
 * reads brokenCar. Each gather or damage hit on a car with Endurance left consumes one point and
 * marks the durable value dirty; at zero it starts a bubble talk, hides the gather icon and
 * disables the attack detector. Awake wires the detector, and Start binds the opening Timeline
 * that each hit replays on the model.
 */
using System;
using Ludiq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Undying;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Item;
using Undying.Service;

public class BrokenCarBehaviour : MonoActorBehaviour<BrokenCar>, ICustomizeAttackedSound, IInteractTarget, IGatherableObject, IDurableSource, IStudyTarget, IProgressReader, IAttackTarget, IExistable, IDestructible, IOpeningPerformance, IMinimapActor, IHurtBoxOwner
{
    private SearchTargetController searchTargetController;
    
    
    [SerializeField] private uint maxEndurance = 10;
    [SerializeField] private Transform dropAnchor;
    [SerializeField] private Transform anchor;
    [SerializeField] private Transform studyTarget;
    [SerializeField] private GameObject attackDetector;
    [SerializeField] private DropItemConfig[] attackDropConfig;
    [SerializeField] private DropItemConfig[] gatherDropConfig;
    [SerializeField] private ItemDescription additionalOutput;
    [SerializeField] private string normalTitleTerm = "坏车";
    [SerializeField] private string noEnduranceTitleTerm = "耐久为零的坏车";
    [SerializeField] private string noEnduranceTerm = "耐久为零";
    [SerializeField] private bool noEnduranceInteractable = true;
    [SerializeField] private WorkProgressIndicator workProgressIndicator;
    [SerializeField] private GameObject Model;
    [SerializeField] private PlayableDirector interactAnimation;
    
    private Vector3 startPos;
    private Vector3 startScale;
    private Quaternion startRot;
    private TimelineAsset timeline;
    private Animator _animator;
    [SerializeField] private GameObject GatherObjectIconStateController;

    [Header("受击声音 ")]
    [SerializeField] private string soundEventName;
    [Header("受击声音被检测范围")]
    [SerializeField] private float soundRadius = 3f;
    public string SoundEventName => soundEventName;

    private BrokenCar brokenCar;
    public SearchTargetController SearchTargetController
    {
        get
        {
            // Created lazily on first access, at the car's position at that moment, with hatred
            // disabled; later accesses reuse the same controller.
            if (searchTargetController == null)
            {
                searchTargetController = GameSpawn.CreateSoundTarget_AppointSearchType(soundRadius, transform.position, transform, SearchDetectorUserType.Unknown);
                searchTargetController.EnableHatred(false);
            }

            return searchTargetController;
        }
    }

    /// <summary>
    /// Restores state from saved Endurance: at zero the gather icon is hidden and the attack
    /// detector deactivated, otherwise both are active.
    /// </summary>
    public override void Bind(BrokenCar actor)
    {
        this.brokenCar = actor;
        this.DurableValueDirty = true;
        this.RefreshAttackDetector();
        if (this.brokenCar.Endurance == 0)
        {
            this.GatherObjectIconStateController.SetActive(false);
        }
        else
        {
            this.GatherObjectIconStateController.SetActive(true);
        }
    }

    /// <summary>
    /// New actors start at maxEndurance, so a fresh car takes that many hits or gathers, 10 by
    /// default, before it is destructed.
    /// </summary>
    public override BrokenCar Get_NewActor()
    {
        return new BrokenCar
               {
                   SerializeIdBytes = base.GetSerializedId(),
                   ActorIdHash = base.GetActorId(),
                   Endurance = maxEndurance,
               };
    }

    /// <summary>
    /// False before Bind; a depleted car stays interactable only when noEnduranceInteractable is
    /// set.
    /// </summary>
    public bool Available
    {
        get
        {
            if (brokenCar == null) return false;
            if (brokenCar.Endurance == 0 && !noEnduranceInteractable) return false;
            return true;
        }
    }
    public float InteractDistance => 10;
    public int Priority => 0;
    public string GetDialogTitle()
    {
        // The title term switches once Endurance reaches zero.
        return LanguageService.GetTranslation(brokenCar.Endurance > 0 ? normalTitleTerm : noEnduranceTitleTerm);
    }
    public Vector3 GetOperationTipPosition()
    {
        return transform.position;
    }
    /// <summary>
    /// Never casts: always yields null and false.
    /// </summary>
    public bool TryCast<T>(out T target) where T : class
    {
        target = null;
        return false;
    }

    public GatherAnimationType AnimationType => GatherAnimationType.BendDown;
    public IWorker Worker { get; private set; }

    public Transform AnlingAnchor
    {
        get
        {
            if (anchor != null)
            {
                return anchor;
            }

            return transform;
        }
    }
    public bool CodyCanGather => true;
    public string GatherText
    {
        get
        {
            return LanguageService.GetTranslation("Interact_Collect");
        }
    }

    public Vector3 DropPosition
    {
        get
        {
            if (dropAnchor != null)
            {
                return dropAnchor.position;
            }

            return transform.position;
        }
    }

    public ItemGenerateMethod ItemGenerateMethod => ItemGenerateMethod.ByWorker;
    /// <summary>
    /// Each read draws from gatherDropConfig again, so two reads can return different items.
    /// </summary>
    public ItemInfo Output
    {
        get
        {
            return GetRandomGatherOutput();
        }
    }
    public ItemInfo Bonus
    {
        get
        {
            return GetAdditionalOutput();
        }
    }

    public GameObject GameObject => gameObject;
    /// <summary>
    /// The reason is the untranslated noEnduranceTerm; GiveGatherItem and DropAttackItem read it
    /// right after Endurance hits zero to build the bubble-talk terms.
    /// </summary>
    public (bool, string) CanGather
    {
        get
        {
            if (brokenCar.Endurance == 0)
            {
                return (false, noEnduranceTerm);
            }

            return (true, string.Empty);
        }
    }

    public string InteractId => "InteractData_DismantleCar";

    public void WorkerGatherStart(IWorker worker)
    {
        Worker = worker;
    }

    /// <summary>
    /// Consumes one Endurance only while some remain, yet still hands out an item when Endurance is
    /// already zero. The item is a fresh random draw through Output and is also added to the
    /// progress indicator; Worker is cleared so the gather ends.
    /// </summary>
    public ItemInfo GiveGatherItem(bool costGatherObject)
    {
        if (brokenCar.Endurance > 0)
        {
            brokenCar.Endurance--;
            DurableValueDirty = true;
            if (brokenCar.Endurance == 0)
            {
                // CanGather.Item2 is noEnduranceTerm here because Endurance has just become zero.
                DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.OnUsedLastTime,
                                                            DialogueService.GetCommonTerms(CanGather.Item2, CharacterService.MainPlayerMemberType));
                GatherObjectIconStateController.SetActive(false);
            }
        }

        this.RefreshAttackDetector();
        
        Worker = null;
        var info = Output;
        this.workProgressIndicator.AddItem(info.itemId, info.count);
        return info;
    }

    public void WorkerGatherFail()
    {
        Worker = null;
        if (this.workProgressIndicator)
        {
            this.workProgressIndicator.Clear();
        }
    }

    public void WorkerGatherFinish()
    {
        if (this.workProgressIndicator)
        {
            this.workProgressIndicator.Clear();
        }
    }

    /// <summary>
    /// Fraction of Endurance left, e.g. 3 of 10 gives 0.3; the float casts keep integer division
    /// from yielding 0.
    /// </summary>
    public float DurableValue => (float)brokenCar.Endurance/(float)maxEndurance;
    public event Action OnDurableValueChange;
    public event Action<bool> OnManualShowDurable;

    /// <summary>
    /// Set to true by Bind and on every Endurance change; nothing in this class clears it.
    /// </summary>
    public bool DurableValueDirty { get; set; }
    public Transform StudyAnchor
    {
        get
        {
            if (this.studyTarget)
            {
                return this.studyTarget;       
            }

            return transform;
        }
    }
    /// <summary>
    /// Setting forwards the value to the work progress indicator before storing it; the getter
    /// returns only the stored copy.
    /// </summary>
    public float _Progress
    {
        get
        {
            return progress;
        }
        set
        {
            this.workProgressIndicator.SetProgress(value);
            this.progress = value;
        }
    }

    private float progress;
    public Transform HeadTransform => transform;
    public Transform FootTransform => transform;
    public AttackTargetType AttackTargetType => AttackTargetType.BrokenCar;
    public int HitCostEndurance => 1;
    public GameObject Entity => gameObject;
    public Vector3 Position => transform.position;
    /// <summary>
    /// Attackable until Endurance reaches zero.
    /// </summary>
    public bool CanBeAttack => this.Destructed == false;

    /// <summary>
    /// A hit on a car with Endurance left consumes one point through DropAttackItem, drops a random
    /// attack item and replays the opening animation. Hits on a depleted car only run the common
    /// damage handling and the detector refresh.
    /// </summary>
    public void OnDamage(IAttackDamage attackDamage)
    {
        DamageService.CommonOnDamage(attackDamage);

        var attacker = attackDamage.Attacker;
        if (brokenCar.Endurance > 0)
        {
            this.DropAttackItem();
            this.PlayOpeningAnimation();
            // Checked after DropAttackItem, so this branch runs for the hit that took Endurance
            // from 1 to 0, raising the destructible event for a player attacker.
            if (brokenCar.Endurance == 0)
            {
                if (attacker is IPlayer player)
                {
                    EventService.TriggerInteract("InteractData_Battle_Destructible", player.GetMemberType().ToString());
                }
            }
        }

        RefreshAttackDetector();
    }
    public bool Destructed => brokenCar.Endurance == 0;
    public float DestroyExp => 0;
    public bool CanBeAttackWhenDestructed => false;

    public bool MinimapProxyActive => brokenCar.Endurance != 0;
    
    /// <summary>
    /// Needs an AttackDetector component on attackDetector; registers this behaviour as its owner
    /// and turns its aim and aim-cancel events into OnManualShowDurable true and false.
    /// </summary>
    private void Awake()
    {
        var attackDetector = this.attackDetector.GetComponent<AttackDetector>();
        attackDetector.Owner = this;
        attackDetector.OnAimEvent += () => OnManualShowDurable?.Invoke(true);
        attackDetector.OnAimCancelEvent += () => OnManualShowDurable?.Invoke(false);
    }

    public PlayableDirector openingAnimate
    {
        get => this.interactAnimation;

        set => this.interactAnimation = value;
    }

    public Transform model
    {
        get
        {
            if (!Model)
            {
                return null;
            }

            return Model.transform;
        }
    }

    public bool NeedAnimation => true;

    private void Start()
    {
        BindingAnimationTrack();
    }
    
    /// <summary>
    /// Resets the model to the pose captured in BindingAnimationTrack and enables root motion
    /// before playing, so every replay starts from the same pose. _animator is set only by
    /// BindingAnimationTrack, which must have completed first.
    /// </summary>
    public void PlayOpeningAnimation()
    {
        if (openingAnimate != null && model != null && timeline != null)
        {
            this._animator.applyRootMotion = true;
            this.model.localPosition = this.startPos;
            this.model.localRotation = this.startRot;
            this.model.localScale = this.startScale;
            this.openingAnimate.Play();
        }
    }
    
    /// <summary>
    /// Stops playback first, then restores the captured pose and turns root motion off.
    /// </summary>
    public void StopPlayOpeningAnimation()
    {
        if (this.openingAnimate != null && this.model != null && this.timeline != null)
        {
            this._animator.applyRootMotion = false;
            this.openingAnimate.Stop();
            this.model.localPosition = this.startPos;
            this.model.localRotation = this.startRot;
            this.model.localScale = this.startScale;
        }
    }

    /// <summary>
    /// An argument that is not a TimelineAsset leaves timeline null, which turns the animation
    /// methods into no-ops. It must be called before Start for BindingAnimationTrack to use it.
    /// </summary>
    public void BindingTimeline(object timeline)
    {
        this.timeline = timeline as TimelineAsset;
    }
    
    public void SetModel()
    {
        if (this.Model == null)
        {
            Debug.Log($"<color=#FF0000>Model实例为空，请手动设置交互点对应的模型,交互点名称为{this.gameObject.name}</color>");
        }
    }
    
    /// <summary>
    /// Gets or adds an Animator on the model, records its start pose, assigns the timeline to the
    /// director, binds the track whose stream is named Opening to that Animator, and points each
    /// Control track clip at the model.
    /// </summary>
    public void BindingAnimationTrack()
    {
        if (this.Model == null || this.openingAnimate == null || this.timeline == null)
        {
            return;
        }
        if (this.model.GetComponent<Animator>() == null)
        {
            _animator = this.model.AddComponent<Animator>();
        }
        else
        {
            this._animator = this.model.GetComponent<Animator>();
        }
        
        this.startPos = this.model.localPosition;
        this.startRot = this.model.localRotation;
        startScale = this.model.localScale;
        
        this.openingAnimate.playableAsset = this.timeline;
        if (this.timeline == null)
        {
            Debug.Log($"这个交互点的model没有添加到配置文件里，model名字为：{this.model.name}");
            return;
        }
        foreach (PlayableBinding playableBinding in this.openingAnimate.playableAsset.outputs)
        {
            if (playableBinding.streamName == "Opening")
            {
                this.openingAnimate.SetGenericBinding(playableBinding.sourceObject, this._animator);
            }

            if (playableBinding.sourceObject is ControlTrack)
            {
                var controlTrack = playableBinding.sourceObject as ControlTrack;
                foreach (TimelineClip x in controlTrack.GetClips())
                {
                    var control = x.asset as ControlPlayableAsset;
                    // Binds each control clip's exposed source reference to this car's model
                    // object.
                    this.openingAnimate.SetReferenceValue(control.sourceGameObject.exposedName, this.model.gameObject);
                }
            }
        }
    }
    
    #region IInteractTarget
    public bool IsActive => true;

    #endregion

    #region IGatherableObject
    /// <summary>
    /// Expects Endurance above zero, as OnDamage checks before calling, because the unsigned
    /// counter is decremented unconditionally here.
    /// </summary>
    public void DropAttackItem()
    {
        brokenCar.Endurance--;
        DurableValueDirty = true;
        if (brokenCar.Endurance == 0)
        {
            DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.OnUsedLastTime,
                                                        DialogueService.GetCommonTerms(CanGather.Item2, CharacterService.MainPlayerMemberType));
            GatherObjectIconStateController.SetActive(false);
        }
        ItemService.DropItemAtCircleRandom(GetRandomAttackOutput(), DropPosition, 1f);
    }
    
    private ItemInfo GetRandomAttackOutput()
    {
        return ItemService.GetRandomItemFromDropConfig(attackDropConfig);
    }
    private ItemInfo GetRandomGatherOutput()
    {
        return ItemService.GetRandomItemFromDropConfig(gatherDropConfig);
    }

    /// <summary>
    /// Builds the Bonus item fresh from the additionalOutput description on every read.
    /// </summary>
    private ItemInfo GetAdditionalOutput()
    {
        return ItemService.CreateItemInfo(additionalOutput.ItemId, additionalOutput.Count, additionalOutput.Endurance);
    }

    #endregion

    /// <summary>
    /// The attack detector stays active only while Endurance is above zero.
    /// </summary>
    private void RefreshAttackDetector()
    {
        attackDetector.SetActive(brokenCar.Endurance > 0);
    }

    public void SetAnchor(Transform anchor)
    {
        this.anchor = anchor;
    }
}
