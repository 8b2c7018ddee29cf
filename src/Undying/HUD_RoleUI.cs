/*
 * Drives the two character panels of the in-level HUD: one slot for whichever character the player
 * controls and one for the partner. It covers attribute bars, head sprites, status icons, weapon
 * and ammo readouts, noise indicators, virus tint and the heartbeat animator. FixedUpdate polls
 * the character services every physics step while a level or master state is active and the player
 * has spawned, then writes the results into AsyncReactiveProperty fields. Initialize runs when the
 * game state becomes "LevelNormal" and subscribes to those properties with DistinctUntilChanged,
 * so the RoleController slots are only touched when a value actually changes. Ammo readouts are
 * pushed by weapon events and the "Bag_Dirty" event rather than polled. OnAwake publishes the
 * bubble rects and active-state query through UIService delegates, and OnDestroy unregisters every
 * event and detaches every character hook.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Undying
{
    public class HUD_RoleUI : HUDBase
    {
        /// <summary>
        /// Cancelled, disposed and replaced at the start of every Initialize, so the subscriptions
        /// from a previous Initialize stop before new ones are made.
        /// </summary>
        private CancellationTokenSource _localCancelTokenSource;
        /// <summary>
        /// Recreated each time the main member type changes, inside the member-type subscription in
        /// Initialize.
        /// </summary>
        private CancellationTokenSource _characterRelativeCancelTokenSource;
        /// <summary>
        /// Whichever slot Anling currently occupies (main or partner), reassigned when
        /// MainPlayerMemberType changes; head-sprite and icon updates for Anling go through it.
        /// </summary>
        private RoleController _anlingRoleController;
        /// <summary>
        /// Whichever slot Cody currently occupies, assigned together with _anlingRoleController as
        /// its counterpart.
        /// </summary>
        private RoleController _codyRoleController;
        private bool _initialized;
        /// <summary>
        /// Kept so UnhookCharacterEvents can remove handlers from exactly the object they were
        /// added to, even after the services return a different character.
        /// </summary>
        private IPlayerControlledMainCharacter _hookedMainPlayer;
        private CodyPartnerController _hookedPartner;
        /// <summary>
        /// The magazine weapon whose OnMagazineChanged is currently hooked; replaced in
        /// OnMainPlayerWeaponChanged and cleared on unhook.
        /// </summary>
        private IWeaponWithMagazine _mainPlayerMagazineWeapon;

        /// <summary>
        /// Static, so the polled values are shared by every HUD_RoleUI instance;
        /// UpdateAttributeValue writes them and the Initialize subscriptions read them. All start
        /// at 0.
        /// </summary>
        private static readonly AsyncReactiveProperty<float> MainPlayerHp = new AsyncReactiveProperty<float>(0f);

        private static readonly AsyncReactiveProperty<float> MainPlayerHpUpperLimit =
            new AsyncReactiveProperty<float>(0f);

        private static readonly AsyncReactiveProperty<float> MainPlayerHunger = new AsyncReactiveProperty<float>(0f);

        /// <summary>
        /// An instance field, unlike the static properties around it; it is bound together with
        /// MainPlayerHunger in Initialize.
        /// </summary>
        private readonly AsyncReactiveProperty<float> _mainPlayerHungerUpperLimit =
            new AsyncReactiveProperty<float>(0f);

        private static readonly AsyncReactiveProperty<float> MainPlayerThirsty = new AsyncReactiveProperty<float>(0f);

        private static readonly AsyncReactiveProperty<float> MainPlayerThirstyUpperLimit =
            new AsyncReactiveProperty<float>(0f);

        private static readonly AsyncReactiveProperty<string> MainPlayerWeaponItemId =
            new AsyncReactiveProperty<string>(string.Empty);

        private static readonly AsyncReactiveProperty<int> MainPlayerWeaponEndurance = new AsyncReactiveProperty<int>(0);

        private static readonly AsyncReactiveProperty<float> MainPlayerReloadCooldown =
            new AsyncReactiveProperty<float>(0f);

        private static readonly AsyncReactiveProperty<float> MainPlayerHealth = new AsyncReactiveProperty<float>(0f);

        private static readonly AsyncReactiveProperty<float> MainPlayerHealthUpperLimit =
            new AsyncReactiveProperty<float>(0f);

        private static readonly AsyncReactiveProperty<float> PartnerHp = new AsyncReactiveProperty<float>(0f);

        private static readonly AsyncReactiveProperty<float> PartnerHpUpperLimit =
            new AsyncReactiveProperty<float>(0f);

        private static readonly AsyncReactiveProperty<float> PartnerHunger = new AsyncReactiveProperty<float>(0f);

        private readonly AsyncReactiveProperty<float> _partnerHungerUpperLimit =
            new AsyncReactiveProperty<float>(0f);

        private static readonly AsyncReactiveProperty<float> PartnerThirsty = new AsyncReactiveProperty<float>(0f);

        private readonly AsyncReactiveProperty<float> _partnerThirstyUpperLimit =
            new AsyncReactiveProperty<float>(0f);

        private static readonly AsyncReactiveProperty<string> PartnerWeaponItemId =
            new AsyncReactiveProperty<string>(string.Empty);

        private static readonly AsyncReactiveProperty<float> PartnerReloadCooldown =
            new AsyncReactiveProperty<float>(0f);

        private static readonly AsyncReactiveProperty<float> PartnerHealth = new AsyncReactiveProperty<float>(0f);

        private static readonly AsyncReactiveProperty<int> PartnerPlayerWeaponEndurance = new AsyncReactiveProperty<int>(0);

        /// <summary>
        /// Starts as Anling and is overwritten on every poll from WorldService; its changes drive
        /// the slot mapping and attribute layout in Initialize.
        /// </summary>
        private static readonly AsyncReactiveProperty<MemberType> MainPlayerMemberType =
            new AsyncReactiveProperty<MemberType>(MemberType.Anling);

        /// <summary>
        /// Noise sources currently near the main player; while the list is non-empty, FixedUpdate
        /// shows the main volume icon. The Add/Remove methods keep each source in the list at most
        /// once.
        /// </summary>
        private List<SearchTargetController> mainPlayerClosedNoiseSource =
            new List<SearchTargetController>();

        /// <summary>
        /// Same role as the main list, for the partner volume icon and its "partnerInNoise"
        /// animator flag.
        /// </summary>
        private List<SearchTargetController> partnerPlayerClosedNoiseSource =
            new List<SearchTargetController>();

        /// <summary>
        /// Written every FixedUpdate; only a change reaches the head-sprite subscription in
        /// Initialize.
        /// </summary>
        private readonly AsyncReactiveProperty<HUD_RoleUI.AnlingHeadState> _anlingHeadState =
            new AsyncReactiveProperty<AnlingHeadState>(AnlingHeadState.Normal);

        private readonly AsyncReactiveProperty<HUD_RoleUI.CodyHeadState> _codyHeadState =
            new AsyncReactiveProperty<CodyHeadState>(CodyHeadState.Normal);

        /// <summary>
        /// Poisoning/normal icon state for Anling, routed to whichever slot Anling occupies.
        /// </summary>
        private readonly AsyncReactiveProperty<IconState> _anlingIconState =
            new AsyncReactiveProperty<IconState>(IconState.Normal);

        private readonly AsyncReactiveProperty<IconState> _codyIconState =
            new AsyncReactiveProperty<IconState>(IconState.Normal);
        
        /// <summary>
        /// Main character头像，受到数值的改变而改变
        /// </summary>
        public enum AnlingHeadState
        {
            Normal,
            HalfZombie,
            Zombie,
            /// <summary>
            /// Chosen by FixedUpdate when Anling is weak but not mad.
            /// </summary>
            HalfZombieWeak
        }
                
        /// <summary>
        /// Cody头像
        /// </summary>
        public enum CodyHeadState
        {
            Normal,
            /// <summary>
            /// Chosen when CodyService reports Cody scared; this wins over Sad.
            /// </summary>
            Scared,
            /// <summary>
            /// Chosen when Cody's temperature is at or below the configured cold threshold. It is
            /// the only head state that passes true as the second argument to SetHeadSprite.
            /// </summary>
            Sad,
        }
        
        /// <summary>
        /// HUD UI上标识正在中毒的图标
        /// </summary>
        public enum IconState
        {
            Normal,
            /// <summary>
            /// Shown only when a PoisoningBuff is present and the character's head equipment slot
            /// is empty.
            /// </summary>
            Poisoning,
            /// <summary>
            /// Set only for Cody, when the Temperature attribute is below 20.
            /// </summary>
            Raining
        }

        /// <summary>
        /// Assigned in OnAwake; GetRoleUIActive reads this rather than the calling instance.
        /// </summary>
        public static HUD_RoleUI Instance;
        /// <summary>
        /// Always the panel for the controlled character; which character that is follows
        /// MainPlayerMemberType.
        /// </summary>
        [SerializeField] private RoleController mainRoleController;
        [SerializeField] private RoleController partnerRoleController;
        /// <summary>
        /// SetupRoleControllers uses entry 0 for the main slot and entry 1 for the partner slot, so
        /// the list needs at least two elements.
        /// </summary>
        [SerializeField] private List<UIRoleAttribute> roleAttributes;

        [Header("CodyHead")] 
        [SerializeField] private Animator animator_CodyHead;
        [SerializeField] private Sprite sprite_codyNormal;
        [SerializeField] private Sprite sprite_codySad;
        [SerializeField] private Sprite sprite_codyScared;

        /// <summary>
        /// Its alpha is set every tick by UpdateCodyRole to dim the partner panel when Cody is
        /// absent.
        /// </summary>
        [SerializeField] private CanvasGroup cody_canvasGroup;

        [FormerlySerializedAs("img_virus"), Header("AnlingVirus")] [SerializeField]
        private Image imgVirus;

        [FormerlySerializedAs("img_virus2"), SerializeField] private Image imgVirus2;

        #region 心跳动画

        /// <summary>
        /// Driven through the bools "Mad", "BeforeMad" and "Beat" by SetHeartBeat, and played
        /// directly by HeartBeat.
        /// </summary>
        [Header("HeartBeat")] [SerializeField] private Animator animator_heat;

        #endregion

        #region 本体头像

        [Header("AnlingHead")] [SerializeField]
        private Animator animator_AnlingHead;

        [SerializeField] private Sprite sprite_anlingHeadNormal;
        [SerializeField] private Sprite sprite_anlingHeadHalfZombie;
        [SerializeField] private Sprite sprite_anlingHeadZombie;
        [SerializeField] private Sprite sprite_anlingHeadHalfZombieWeak;

        #endregion

        /// <summary>
        /// Index 0 is the main player's bubble anchor and index 1 the partner's; both are exposed
        /// through UIService, so the array needs two entries.
        /// </summary>
        [Header("BubbleHolder")] [SerializeField]
        private RectTransform[] bubbleHolder;


        #region 声音反馈相关

        private bool _showLearnBubble;
        private Transform _cacheLearnTrans;
        

        /// <summary>
        /// Shown while mainPlayerClosedNoiseSource is non-empty and driven by the "inNoise" bool.
        /// </summary>
        [Header("声音图标")] [SerializeField] private Animator mainRoleVolumeAnimator;
        [SerializeField] private Animator partnerRoleVolumeAnimator;

        #endregion

        /// <summary>
        /// Supplies the six virus tint colours used by OnAwake and CheckAnlingVirus.
        /// </summary>
        [SerializeField] private MotherPerformStateConfig motherPerformStateConfig;

        /// <summary>
        /// Each buff icon is refreshed every tick from one equipment slot: Head feeds the mask
        /// icon, Body the raincoat icon and Back the back icon.
        /// </summary>
        [SerializeField] private CharacterBuffView mainPlayerMaskIcon;
        [SerializeField] private CharacterBuffView mainPlayerRaincoatIcon;
        [SerializeField] private CharacterBuffView mainPlayerIconbackIcon;
        [SerializeField] private CharacterBuffView partnerMaskIcon;
        [SerializeField] private CharacterBuffView partnerRaincoatIcon;
        [SerializeField] private CharacterBuffView partnerIconbackIcon;

        /// <summary>
        /// Published to UIService in OnAwake; it needs bubbleHolder to have at least two elements.
        /// </summary>
        private RectTransform GetPartnerRect()
        {
            return bubbleHolder[1];
        }

        private RectTransform GetMainPlayerRect()
        {
            return bubbleHolder[0];
        }


        /// <summary>
        /// Reads the static Instance, so it reports on the most recently awakened HUD, not
        /// necessarily the one the delegate was created from.
        /// </summary>
        private bool GetRoleUIActive()
        {
            return Instance.gameObject.activeSelf;
        }

        /// <summary>
        /// Runs the registration once per instance. Both "Bag_Dirty" handlers are registered, so a
        /// bag change refreshes the partner count and the main weapon ammo together. Both virus
        /// images start on the Virus1 colour.
        /// </summary>
        protected override void OnAwake()
        {
            Instance = this;
            UIService.RoleUIActiveImpl = GetRoleUIActive;
            UIService.GetRoleUIMainPlayerRectImpl = GetMainPlayerRect;
            UIService.GetRoleUIPartnerRectImpl = GetPartnerRect;
            imgVirus.color = imgVirus2.color = motherPerformStateConfig.colorVirus_1_0;

            EventService.Register("GameStateChange", OnGameStateChanged);
            EventService.Register("LowEndurance", OnLowEnduranceEvent);
            EventService.Register("Bag_Dirty", OnPartnerBulletCountChangedEvent);
            EventService.Register("Bag_Dirty", OnMainPlayerWeaponBulletChangedEvent);
        }

        /// <summary>
        /// Polls once per physics step and only in the InLevel and Master states after the player
        /// has spawned. The order is noise icons, head and icon states, virus tint, heartbeat,
        /// late-night subtitle, attribute values, equipment icons and Cody panel alpha.
        /// </summary>
        private void FixedUpdate()
        {
            var gameState = GameStateService.CurrentGameState;
            switch (gameState)
            {
                case GameState.InLevel:
                case GameState.Master:
                    if (!GameStateService.PlayerSpawned)
                    {
                        return;
                    }

                    // The GameObject is activated before the animator flag is set, because the
                    // flag check requires the object to be active in the hierarchy. That check
                    // also guards against a hidden parent.
                    if (mainPlayerClosedNoiseSource.Count > 0)
                    {
                        if (!mainRoleVolumeAnimator.gameObject.activeSelf)
                        {
                            mainRoleVolumeAnimator.gameObject.SetActive(true);
                        }

                        if (mainRoleVolumeAnimator.gameObject.activeInHierarchy&& !mainRoleVolumeAnimator.GetBool("inNoise"))
                        {
                            mainRoleVolumeAnimator.SetBool("inNoise", true);
                        }
                    }
                    else
                    {
                        if (mainRoleVolumeAnimator.gameObject.activeSelf)
                        {
                            mainRoleVolumeAnimator.gameObject.SetActive(false);
                        }

                        if (mainRoleVolumeAnimator.gameObject.activeInHierarchy && mainRoleVolumeAnimator.GetBool("inNoise"))
                        {
                            mainRoleVolumeAnimator.SetBool("inNoise", false);
                        }
                    }
                    
                    // Mirrors the main-player block with the partner list, animator and
                    // "partnerInNoise" flag.
                    if (partnerPlayerClosedNoiseSource.Count > 0)
                    {
                        if (!partnerRoleVolumeAnimator.gameObject.activeSelf)
                        {
                            partnerRoleVolumeAnimator.gameObject.SetActive(true);
                        }

                        if (partnerRoleVolumeAnimator.gameObject.activeInHierarchy&&!partnerRoleVolumeAnimator.GetBool("partnerInNoise"))
                        {
                            partnerRoleVolumeAnimator.SetBool("partnerInNoise", true);
                        }
                    }
                    else
                    {
                        if (partnerRoleVolumeAnimator.gameObject.activeSelf)
                        {
                            partnerRoleVolumeAnimator.gameObject.SetActive(false);
                        }

                        if (partnerRoleVolumeAnimator.gameObject.activeInHierarchy && partnerRoleVolumeAnimator.GetBool("partnerInNoise"))
                        {
                            partnerRoleVolumeAnimator.SetBool("partnerInNoise", false);
                        }
                    }
                    #region 角色头像状态相关
                    // Priority runs mad before weak. A mad Anling gets Zombie even if also weak, a
                    // weak one gets HalfZombieWeak, and a missing Anling falls through to Normal
                    // because both tests fail on null.
                    var anling = CharacterService.GetAnling();

                    if (anling is IAnling { IsMad: true })
                    {
                        _anlingHeadState.Value = AnlingHeadState.Zombie;
                    }
                    else if (anling != null && anling.IsWeak)
                    {
                        _anlingHeadState.Value = AnlingHeadState.HalfZombieWeak;
                    }
                    else
                    {
                        _anlingHeadState.Value = AnlingHeadState.Normal;
                    }

                   
                    // Scared beats cold. For example, if Cody is scared and at the cold threshold,
                    // the head shows Scared.
                    var isCodyClod = CodyService.IsScared;
                    var isCodyTemperatureIsCold = CheckCodyTemperatureIsCold();
                    if (isCodyClod)
                        _codyHeadState.Value = CodyHeadState.Scared;
                    else if (isCodyTemperatureIsCold)
                        _codyHeadState.Value = CodyHeadState.Sad;
                    else
                        _codyHeadState.Value = CodyHeadState.Normal;


                    // A head item of any kind suppresses the poisoning icon. A poisoned Anling
                    // wearing something in the Head slot shows Normal.
                    var isAnlingPoisoningBuff = AnlingService.GetBuff<PoisoningBuff>() != null;
                    var isAnlingWearSchutzen = AnlingService.GetEquipmentItemReference(EquipmentSlotType.Head) != ItemReference.Null;
                    _anlingIconState.Value = isAnlingPoisoningBuff && !isAnlingWearSchutzen ? IconState.Poisoning : IconState.Normal;
                    
                    var codyCodyPoisoningBuff = CodyService.GetBuff<PoisoningBuff>() != null;

                    // This uses a fixed threshold of 20, while the head state uses
                    // CharacterTemperatureSystem's cold temperature. With a temperature of 18 and
                    // a cold threshold of 10, Cody shows the Raining icon but, if not scared, a
                    // Normal head.
                    var isCodyColdTemprature = CodyService.GetAttributeValue("Temperature") < 20f;
                    var isCodyWearSchutzen = CodyService.GetEquipmentItemReference(EquipmentSlotType.Head) != ItemReference.Null;
                    // Poisoning takes priority over Raining, and both need the same head-slot rule
                    // as Anling for the poisoning case.
                    if (codyCodyPoisoningBuff && !isCodyWearSchutzen)
                        _codyIconState.Value = IconState.Poisoning;
                    else if (isCodyColdTemprature)
                        _codyIconState.Value = IconState.Raining;
                    else
                        _codyIconState.Value = IconState.Normal;
                    #endregion
                    
                    
                    CheckAnlingVirus();

                    // The heartbeat is set only when the main player also implements IAnling;
                    // SetHeartBeat then applies its own IMainPlayerAnling check.
                    var mainPlayer = CharacterService.GetAnling();
                    if (mainPlayer != null)
                    {
                        if (mainPlayer is IAnling anling1)
                        {
                            SetHeartBeat(anling1.IsMad, mainPlayer.IsWeak);
                        }
                    }
                    
                    CheckLateNightSubtitle();
                    // Pushes the freshly polled values into the reactive properties; subscribers
                    // react only to the ones that differ from the last write.
                    UpdateAttributeValue();
                    RefreshEquipmentBuff();
                    UpdateCodyRole();
                    break;
            }
        }

        /// <summary>
        /// Runs after the frame's updates. It skips entirely until the common inventory exists, and
        /// recounts only when the inventory reports itself dirty.
        /// </summary>
        private void LateUpdate()
        {
            if (InventoryService.CommonInventory == null)
            {
                return;
            }

            if (InventoryService.CommonInventory.IsDirty)
            {
                CalculateBulletCount();
            }
        }

        /// <summary>
        /// When Cody is main, the panel stays fully opaque. When Anling is main and
        /// CharacterService has no Cody, the partner panel drops to 0.3 alpha; otherwise it is
        /// restored to 1.
        /// </summary>
        private void UpdateCodyRole()
        {
            if (MainPlayerMemberType.Value != MemberType.Anling)
            {
                cody_canvasGroup.alpha = 1;
            }
            else
            {
                if (CharacterService.GetCody() == null)
                {
                    cody_canvasGroup.alpha = .3f;
                    return;
                }

                cody_canvasGroup.alpha = 1f;
            }
        }

        /// <summary>
        /// Each upper limit is the y component of the attribute's range. All values are read first,
        /// then written, with the member type written before the attribute values. The partner has
        /// no Health limit read here.
        /// </summary>
        private void UpdateAttributeValue()
        {
            var mainPlayerHpUpperLimit = CharacterService.GetMainPlayerAttributeRange("Hp").y;
            var mainPlayerHp = CharacterService.GetMainPlayerAttributeValue("Hp");
            var mainPlayerHungerUpperLimit = CharacterService.GetMainPlayerAttributeRange("Hunger").y;
            var mainPlayerHunger = CharacterService.GetMainPlayerAttributeValue("Hunger");
            var mainPlayerThirsty = CharacterService.GetMainPlayerAttributeValue("Thirsty");
            var mainPlayerThirstyUpperLimit = CharacterService.GetMainPlayerAttributeRange("Thirsty").y;
            var mainPlayerWeaponItemId = CharacterService.GetMainPlayerWeaponItemId();
            var mainPlayerWeaponEndurance = CharacterService.GetMainPlayerWeaponEndurance();
            var mainPlayerReloadCooldown = CharacterService.GetMainPlayerReloadCooldown();
            var mainPlayerHealth = CharacterService.GetMainPlayerAttributeValue("Health");
            var mainPlayerHealthUpperLimit =
                CharacterService.GetMainPlayerAttributeRange("Health").y;


            var partnerHpUpperLimit = CharacterService.GetPartnerAttributeRange("Hp").y;
            var partnerHp = CharacterService.GetPartnerAttributeValue("Hp");
            var partnerHunger = CharacterService.GetPartnerAttributeValue("Hunger");
            var partnerHungerUpperLimit = CharacterService.GetPartnerAttributeRange("Hunger").y;
            var partnerThirsty = CharacterService.GetPartnerAttributeValue("Thirsty");
            var partnerThirstyUpperLimit = CharacterService.GetPartnerAttributeRange("Thirsty").y;
            var partnerWeaponItemId = CharacterService.GetPartnerWeaponItemId();
            var partnerReloadCooldown = CharacterService.GetPartnerReloadCooldown();
            var partnerHealth = CharacterService.GetPartnerAttributeValue("Health");
            var partnerPlayerWeaponEndurance = CharacterService.GetPartnerWeaponEndurance();


            MainPlayerMemberType.Value = WorldService.GetMainPlayerType();

            MainPlayerHpUpperLimit.Value = mainPlayerHpUpperLimit;
            MainPlayerHp.Value = mainPlayerHp;
            MainPlayerHunger.Value = mainPlayerHunger;
            _mainPlayerHungerUpperLimit.Value = mainPlayerHungerUpperLimit;
            MainPlayerThirsty.Value = mainPlayerThirsty;
            MainPlayerThirstyUpperLimit.Value = mainPlayerThirstyUpperLimit;
            MainPlayerWeaponItemId.Value = mainPlayerWeaponItemId;
            MainPlayerWeaponEndurance.Value = mainPlayerWeaponEndurance;
            MainPlayerReloadCooldown.Value = mainPlayerReloadCooldown;
            MainPlayerHealth.Value = mainPlayerHealth;
            MainPlayerHealthUpperLimit.Value = mainPlayerHealthUpperLimit;

            PartnerHp.Value = partnerHp;
            PartnerHpUpperLimit.Value = partnerHpUpperLimit;
            PartnerHunger.Value = partnerHunger;
            _partnerHungerUpperLimit.Value = partnerHungerUpperLimit;
            PartnerThirsty.Value = partnerThirsty;
            _partnerThirstyUpperLimit.Value = partnerThirstyUpperLimit;
            PartnerWeaponItemId.Value = partnerWeaponItemId;
            PartnerReloadCooldown.Value = partnerReloadCooldown;
            PartnerHealth.Value = partnerHealth;
            PartnerPlayerWeaponEndurance.Value = partnerPlayerWeaponEndurance;
        }

        /// <summary>
        /// Picks the weapon slot of whichever character CharacterService reports as main. It
        /// queries that character's bullet count only when the reference is valid; member types
        /// other than Anling and Cody leave the reference at its default.
        /// </summary>
        private void CalculateBulletCount()
        {
            var itemReference = default(ItemReference);
            switch (CharacterService.MainPlayerMemberType)
            {
                case MemberType.Anling:
                    itemReference = AnlingService.GetEquipmentItemReference(EquipmentSlotType.Weapon);
                    break;
                case MemberType.Cody:
                    itemReference = CodyService.GetEquipmentItemReference(EquipmentSlotType.Weapon);
                    break;
                default:
                    break;
            }
            if (itemReference.IsValid())
            {
                switch (CharacterService.MainPlayerMemberType)
                {
                    case MemberType.Anling:
                        var temp_AnlingRemainBulletCount = AnlingService.GetBulletCount();
                        break;
                    case MemberType.Cody:
                        var temp_CodyRemainBulletCount = CodyService.GetBulletCount();
                        break;
                    default:
                        break;
                }

            }
        }

        /// <summary>
        /// Unregisters the same handler delegates registered in OnAwake, then detaches any
        /// character and weapon hooks made by Initialize or OnMainPlayerWeaponChanged.
        /// </summary>
        private void OnDestroy()
        {
            EventService.UnRegister("GameStateChange", OnGameStateChanged);
            EventService.UnRegister("Bag_Dirty", OnPartnerBulletCountChangedEvent);
            EventService.UnRegister("Bag_Dirty", OnMainPlayerWeaponBulletChangedEvent);
            EventService.UnRegister("LowEndurance", OnLowEnduranceEvent);
            UnhookCharacterEvents();
        }

        /// <summary>
        /// Each branch nulls its field after detaching, so calling this twice is harmless.
        /// Initialize relies on that by calling it before re-hooking.
        /// </summary>
        private void UnhookCharacterEvents()
        {
            if (_hookedMainPlayer != null)
            {
                // The endurance handler is removed from the hooked player's current weapon.
                if (_hookedMainPlayer.Weapon != null)
                {
                    _hookedMainPlayer.Weapon.OnEnduranceChanged -= OnMainPlayerWeaponEnduranceChanged;
                }

                _hookedMainPlayer.OnWeaponChanged -= OnMainPlayerWeaponChanged;
                _hookedMainPlayer = null;
            }

            if (_hookedPartner != null)
            {
                _hookedPartner.OnWeaponChanged -= OnPartnerWeaponBulletInfoChanged;
                _hookedPartner.OnBulletCountChanged -= OnPartnerBulletCountChanged;
                _hookedPartner = null;
            }

            if (_mainPlayerMagazineWeapon != null)
            {
                _mainPlayerMagazineWeapon.OnMagazineChanged -= OnMainPlayerWeaponBulletChanged;
                _mainPlayerMagazineWeapon = null;
            }
        }

        /// <summary>
        /// args[1] holds the new state name. A non-string value becomes null through "as" and
        /// matches nothing. Every entry into "LevelNormal" re-runs Initialize, which cancels the
        /// previous subscriptions first.
        /// </summary>
        private void OnGameStateChanged(object[] args)
        {
            var newState = args[1] as string;

            if (newState == "LevelNormal")
            {
                Initialize();
            }
        }

        /// <summary>
        /// The Contains check keeps the list free of duplicates, so one Remove call fully clears a
        /// source.
        /// </summary>
        public void AddMainPlayerNoiseSource(SearchTargetController noise)
        {
            if (!mainPlayerClosedNoiseSource.Contains(noise))
            {
                mainPlayerClosedNoiseSource.Add(noise);
            }
        }

        public void RemoveMainPlayerNoiseSource(SearchTargetController noise)
        {
            if (mainPlayerClosedNoiseSource.Contains(noise))
            {
                mainPlayerClosedNoiseSource.Remove(noise);
            }
        }

        public void AddPartnerPlayerNoiseSource(SearchTargetController noise)
        {
            if (!partnerPlayerClosedNoiseSource.Contains(noise))
            {
                partnerPlayerClosedNoiseSource.Add(noise);
            }
        }

        public void RemovePartnerPlayerNoiseSource(SearchTargetController noise)
        {
            if (partnerPlayerClosedNoiseSource.Contains(noise))
            {
                partnerPlayerClosedNoiseSource.Remove(noise);
            }
        }

        /// <summary>
        /// args[0] must be a boxed MemberType. The matching character's slot plays the animation,
        /// and any other member type is routed to the partner slot.
        /// </summary>
        private void OnLowEnduranceEvent(object[] args)
        {
            var memberType = (MemberType)args[0];
            if (WorldService.GetMainPlayerType()==memberType)
            {
                mainRoleController.PlayLowEnduranceAnimation();
            }
            else
            {
                partnerRoleController.PlayLowEnduranceAnimation();
            }
        }

        public RoleController GetMainRoleController()
        {
            return mainRoleController;
        }

        /// <summary>
        /// Makes two fire-and-forget subscriptions, one on the value and one on the limit. Either
        /// change calls onValueChanged with both current values. If Hp goes from 80 to 75 with a
        /// limit of 100, the call is (75, 100); a later limit change to 120 gives (75, 120). A null
        /// limit source makes only the value subscription and passes 100 as the limit.
        /// </summary>
        private void BindAttribute(AsyncReactiveProperty<float> valueSource,
            AsyncReactiveProperty<float> upperLimitSource, System.Action<float, float> onValueChanged,
            CancellationToken token)
        {
            valueSource.DistinctUntilChanged().ForEachAsync(x =>
                onValueChanged(valueSource.Value, upperLimitSource?.Value ?? 100), token);
            if (upperLimitSource != null)
            {
                upperLimitSource.DistinctUntilChanged().ForEachAsync(
                    x => onValueChanged(valueSource.Value, upperLimitSource.Value),
                    token);
            }
        }

        /// <summary>
        /// Can run many times. The old local token is cancelled before a new one is created, and
        /// the subscriptions use a token linked to both that source and the GameObject's destroy
        /// token, so either one ends them.
        /// </summary>
        private void Initialize()
        {
            _localCancelTokenSource?.Cancel();
            _localCancelTokenSource?.Dispose();
            _localCancelTokenSource = new CancellationTokenSource();
            var tokenSource =
                CancellationTokenSource.CreateLinkedTokenSource(gameObject.GetCancellationTokenOnDestroy(),
                    _localCancelTokenSource.Token);
            // Rebuilds the slot layout whenever the main member type changes. It sets up both
            // controllers, remaps which slot holds Anling and Cody, and shows the matching head
            // icons and attribute rows.
            MainPlayerMemberType.DistinctUntilChanged().ForEachAsync(mainPlayerMemberType =>
            {
                SetupRoleControllers();
                _anlingRoleController = mainPlayerMemberType == MemberType.Anling ? mainRoleController : partnerRoleController;
                _codyRoleController = mainPlayerMemberType == MemberType.Cody ? mainRoleController : partnerRoleController;
                var mainPlayerAttributes = new[]
                {
                    "Hp", "Hunger", "Thirsty"
                };
                var mainPlayerAttributesWithHealth = new string[]
                {
                    "Hp", "Hunger", "Thirsty", "Health"
                };

                // The partner is the other of the two characters. Anling rows are Hp, Hunger and
                // Thirsty, and Cody rows add Health. With Cody main, the main slot shows four rows
                // and the partner slot three.
                var partnerType = mainPlayerMemberType == MemberType.Anling ? MemberType.Cody : MemberType.Anling;
                var mainCharacterAttributes = mainPlayerMemberType == MemberType.Anling
                    ? mainPlayerAttributes
                    : mainPlayerAttributesWithHealth;
                var partnerAttributes =
                    partnerType == MemberType.Anling ? mainPlayerAttributes : mainPlayerAttributesWithHealth;
                mainRoleController.ShowRole(GetHeadIconSprite(mainPlayerMemberType));
                mainRoleController.SetActiveAttributeView(mainCharacterAttributes);
                partnerRoleController.ShowRole(GetHeadIconSprite(partnerType));
                partnerRoleController.SetActiveAttributeView(partnerAttributes);
              


                _characterRelativeCancelTokenSource?.Cancel();
                _characterRelativeCancelTokenSource?.Dispose();
                _characterRelativeCancelTokenSource = new CancellationTokenSource();
            }, tokenSource.Token);
            #region 血量、饥饿、口渴、生命值、子弹UI状态绑定

            // These bindings target the fixed main and partner slots, not a specific character, so
            // after a swap the same subscriptions feed whichever character now occupies each slot.
            BindAttribute(MainPlayerHp, MainPlayerHpUpperLimit, mainRoleController.SetHp, tokenSource.Token);
            BindAttribute(MainPlayerHunger, _mainPlayerHungerUpperLimit, mainRoleController.SetHunger, tokenSource.Token);
            BindAttribute(MainPlayerThirsty, MainPlayerThirstyUpperLimit, mainRoleController.SetThirsty, tokenSource.Token);
            BindAttribute(MainPlayerHealth, MainPlayerHealthUpperLimit, mainRoleController.SetHealth, tokenSource.Token);

            BindAttribute(PartnerHp, PartnerHpUpperLimit, partnerRoleController.SetHp, tokenSource.Token);
            BindAttribute(PartnerHunger, _partnerHungerUpperLimit, partnerRoleController.SetHunger, tokenSource.Token);
            BindAttribute(PartnerThirsty, _partnerThirstyUpperLimit, partnerRoleController.SetThirsty, tokenSource.Token);
            // Partner Health is always bound; its bar is shown only while Cody is the partner. No
            // partner limit is tracked, so the default limit of 100 applies.
            BindAttribute(PartnerHealth, null, partnerRoleController.SetHealth, tokenSource.Token);
            #endregion

            //角色状态头像
            _anlingHeadState.DistinctUntilChanged().ForEachAsync((x) =>
            {
                // Uses _anlingRoleController, so the sprite lands in whichever slot Anling
                // occupies at the moment of the change.
                switch (x)
                {
                    case AnlingHeadState.Normal:
                        _anlingRoleController.SetHeadSprite(sprite_anlingHeadNormal, false);
                        break;
                    case AnlingHeadState.HalfZombie:
                        _anlingRoleController.SetHeadSprite(sprite_anlingHeadHalfZombie, false);
                        break;
                    case AnlingHeadState.Zombie:
                        _anlingRoleController.SetHeadSprite(sprite_anlingHeadZombie, false);
                        break;
                    case AnlingHeadState.HalfZombieWeak:
                        _anlingRoleController.SetHeadSprite(sprite_anlingHeadHalfZombieWeak, false);
                        break;
                }
            }, tokenSource.Token);

            _codyHeadState.DistinctUntilChanged().ForEachAsync(x =>
            {
                switch (x)
                {
                    case CodyHeadState.Normal:
                        _codyRoleController.SetHeadSprite(sprite_codyNormal, false);
                        break;
                    case CodyHeadState.Scared:
                        _codyRoleController.SetHeadSprite(sprite_codyScared, false);
                        break;
                    case CodyHeadState.Sad:
                        _codyRoleController.SetHeadSprite(sprite_codySad, true);
                        break;
                }
            }, tokenSource.Token);


            _anlingIconState.DistinctUntilChanged().ForEachAsync(
                x => { _anlingRoleController.SetIconState(x); }, tokenSource.Token);

            _codyIconState.DistinctUntilChanged().ForEachAsync(
                x => { _codyRoleController.SetIconState(x); },
                tokenSource.Token);

            //主武器图标和信息
            MainPlayerWeaponItemId.DistinctUntilChanged().ForEachAsync(x =>
            {
                mainRoleController.SetWeaponIcon(x);
            }, tokenSource.Token);
            // The item id is re-read from CharacterService, and the maximum comes from the weapon
            // slot of the current main member. No weapon gives (0, 1). A weapon whose prototype
            // fails CheckWithEndurance passes -1 as the value, with its maximum.
            MainPlayerWeaponEndurance.DistinctUntilChanged().ForEachAsync(x =>
            {
                var mainPlayerWeaponItemId = CharacterService.GetMainPlayerWeaponItemId();
                if (!string.IsNullOrEmpty(mainPlayerWeaponItemId))
                {
                    var maxEndurance = GetMainPlayerWeaponItemRef().GetItemInfo().GetMaxEndurance();
                    if (ItemService.GetItemPrototypeByItemId(mainPlayerWeaponItemId).CheckWithEndurance())
                    {
                        mainRoleController.SetWeaponEndurance(x, maxEndurance);
                    }
                    else
                    {
                        mainRoleController.SetWeaponEndurance(-1, maxEndurance);
                    }
                }
                else
                {
                    mainRoleController.SetWeaponEndurance(0, 1);
                }
            }, tokenSource.Token);
            MainPlayerReloadCooldown.DistinctUntilChanged().ForEachAsync(x =>
            {
                mainRoleController.SetReloadCooldown(x);
            }, tokenSource.Token);

            //外行星武器图标和信息
            PartnerWeaponItemId.DistinctUntilChanged().ForEachAsync(x =>
            {
                partnerRoleController.SetWeaponIcon(x);
            }, tokenSource.Token);
            PartnerReloadCooldown.DistinctUntilChanged().ForEachAsync(x =>
            {
                partnerRoleController.SetReloadCooldown(x);
            }, tokenSource.Token);
            // Unlike the main-player branch, there is no CheckWithEndurance test; any equipped
            // partner weapon shows its endurance value against its maximum.
            PartnerPlayerWeaponEndurance.DistinctUntilChanged().ForEachAsync(x =>
            {
                var partnerWeaponItemId = CharacterService.GetPartnerWeaponItemId();
                if (!string.IsNullOrEmpty(partnerWeaponItemId))
                {
                    var maxEndurance = GetPartnerWeaponItemRef().GetItemInfo().GetMaxEndurance();

                    partnerRoleController.SetWeaponEndurance(x, maxEndurance);
                }
                else
                {
                    partnerRoleController.SetWeaponEndurance(0, 1);
                }
            }, tokenSource.Token);
            // Detaches earlier hooks before attaching new ones so repeated Initialize calls don't
            // stack handlers on the same character.
            UnhookCharacterEvents();
            // Only a main player implementing IPlayerControlledMainCharacter gets the
            // weapon-change hook, and only a partner that is a CodyPartnerController gets its
            // weapon and count hooks.
            if (CharacterService.GetMainPlayer() is IPlayerControlledMainCharacter player)
            {
                player.OnWeaponChanged += OnMainPlayerWeaponChanged;
                _hookedMainPlayer = player;
            }

            if (CharacterService.GetPartnerPlayer() is CodyPartnerController partnerController)
            {
                partnerController.OnWeaponChanged += OnPartnerWeaponBulletInfoChanged;
                partnerController.OnBulletCountChanged += OnPartnerBulletCountChanged;
                _hookedPartner = partnerController;
            }

            // Forces one refresh of both ammo readouts so the HUD shows the current weapons
            // without waiting for the first change event.
            OnMainPlayerWeaponChanged();
            OnPartnerWeaponBulletInfoChanged();
            _initialized = true;
        }
        /// <summary>
        /// Follows the cached MainPlayerMemberType rather than CharacterService, and returns
        /// ItemReference.Null for member types other than Anling and Cody.
        /// </summary>
        private ItemReference GetMainPlayerWeaponItemRef()
        {
            switch (MainPlayerMemberType.Value)
            {
                case MemberType.Anling:
                    // 无论之前在手上哪一个装备武器，只要加入主控就用本体的装备武器
                    return AnlingService.GetEquipmentItemReference(EquipmentSlotType.Weapon);
                case MemberType.Cody:
                    // 无论之前在手上哪一个装备武器，只要加入主控就用科迪的装备武器
                    return CodyService.GetEquipmentItemReference(EquipmentSlotType.Weapon);
                default:
                    return ItemReference.Null;
            }
        }

        /// <summary>
        /// The mirror of GetMainPlayerWeaponItemRef: it reads the other character's weapon slot.
        /// </summary>
        private ItemReference GetPartnerWeaponItemRef()
        {
            switch (MainPlayerMemberType.Value)
            {
                case MemberType.Anling:
                    return CodyService.GetEquipmentItemReference(EquipmentSlotType.Weapon);
                case MemberType.Cody:
                    return AnlingService.GetEquipmentItemReference(EquipmentSlotType.Weapon);
                default:
                    return ItemReference.Null;
            }
        }

        /// <summary>
        /// Same mapping for any slot, used by RefreshEquipmentBuff for the main player's buff
        /// icons.
        /// </summary>
        private ItemReference GetMainPlayerEquipmentItem(EquipmentSlotType type)
        {
            switch (MainPlayerMemberType.Value)
            {
                case MemberType.Anling:
                    return AnlingService.GetEquipmentItemReference(type);
                case MemberType.Cody:
                    return CodyService.GetEquipmentItemReference(type);
                default:
                    return ItemReference.Null;
            }
        }

        private ItemReference GetPartnerEquipmentItem(EquipmentSlotType type)
        {
            switch (MainPlayerMemberType.Value)
            {
                case MemberType.Anling:
                    return CodyService.GetEquipmentItemReference(type);
                case MemberType.Cody:
                    return AnlingService.GetEquipmentItemReference(type);
                default:
                    return ItemReference.Null;
            }
        }

        /// <summary>
        /// Moves the magazine hook from the old weapon to the new one. The endurance handler is
        /// removed before it is added so it is never attached twice to the same weapon. The ammo
        /// readout is refreshed only when a weapon is equipped.
        /// </summary>
        private void OnMainPlayerWeaponChanged()
        {
            if (!(CharacterService.GetMainPlayer() is IPlayerControlledMainCharacter player))
            {
                return;
            }

            if (_mainPlayerMagazineWeapon != null)
            {
                _mainPlayerMagazineWeapon.OnMagazineChanged -= OnMainPlayerWeaponBulletChanged;
                _mainPlayerMagazineWeapon = null;
            }

            if (player.Weapon != null)
            {
                player.Weapon.OnEnduranceChanged -= OnMainPlayerWeaponEnduranceChanged;
                player.Weapon.OnEnduranceChanged += OnMainPlayerWeaponEnduranceChanged;
                OnMainPlayerWeaponEnduranceChanged();
                if (player.Weapon is IWeaponWithMagazine weaponWithMagazine)
                {
                    weaponWithMagazine.OnMagazineChanged += OnMainPlayerWeaponBulletChanged;
                    _mainPlayerMagazineWeapon = weaponWithMagazine;
                }

                OnMainPlayerWeaponBulletChanged();
            }
        }

        /// <summary>
        /// 更新主控武器绝对弹夹数和弹药数
        /// </summary>
        private void OnMainPlayerWeaponBulletChanged()
        {
            if (!(CharacterService.GetMainPlayer() is IPlayerControlledMainCharacter player))
            {
                return;
            }

            var weapon = player.Weapon;
            var weaponWithMagazine = weapon as IWeaponWithMagazine;

            if (weaponWithMagazine != null)
            {
                // 武器需要弹药
                // 实体物品弹药ID
                var bulletItemId = weaponWithMagazine.BulletItemId;
                // 玩家背包的绝对弹药数（由于公共仓库的完全合并操作改了，所以这里的数值有问题，所以要让视图层显示体现出公共仓库的数值）
                var bulletItemCount =
                    InventoryService.CommonInventory.GetCanProvideCount(weaponWithMagazine.BulletItemId);
                // 电锯特例
                if (weapon is ItemBoundWeaponBehaviour chainsawBehaviour &&
                    chainsawBehaviour.Item.itemId == "Item_Weapon_Melee_Chainsaw_T01"
                   )
                {
                    bulletItemCount *= SingletonData.ChainsawWeaponConfigAsset.Config.bulletCountPerGas;
                }

                mainRoleController.SetBulletIcon(bulletItemId);
                mainRoleController.SetMagazineInfo(weaponWithMagazine.BulletCount, bulletItemCount);

                EventService.Trigger("Anling_BulletCost");
            }
            // 无需弹药的，需要特殊处理，因为它们也有弹药物品的表现。
            else if (weapon is SlingshotBehaviour slingshotBehaviour)
            {
                var valueSlingshot =
                    CharacterService.GetMainPlayerBulletCount();
                var itemId = valueSlingshot == 0
                    ? string.Empty
                    : CharacterService.GetMainPlayerBulletItemId();
                mainRoleController.SetBulletIcon(itemId);
                // 在角色表现上只需关注弹药数量，玩家身上的弹药数量是统一的
                mainRoleController.SetSlingShotBulletCount(valueSlingshot);
            }
            else
            {
                mainRoleController.SetBulletIcon(string.Empty);
                mainRoleController.SetBulletCountEmpty();
            }
        }

        /// <summary>
        /// Runs on "Bag_Dirty" with the message ignored. Its body matches
        /// OnMainPlayerWeaponBulletChanged, so a change to one needs the same change in the other.
        /// </summary>
        private void OnMainPlayerWeaponBulletChangedEvent(object[] msg)
        {
            if (!(CharacterService.GetMainPlayer() is IPlayerControlledMainCharacter player))
            {
                return;
            }

            var weapon = player.Weapon;
            var weaponWithMagazine = weapon as IWeaponWithMagazine;

            if (weaponWithMagazine != null)
            {
                // 武器需要弹药
                // 实体物品弹药ID
                var bulletItemId = weaponWithMagazine.BulletItemId;
                // 玩家背包的绝对弹药数（由于公共仓库的完全合并操作改了，所以这里的数值有问题，所以要让视图层显示体现出公共仓库的数值）
                var bulletItemCount =
                    InventoryService.CommonInventory.GetCanProvideCount(weaponWithMagazine.BulletItemId);
                // 电锯特例
                if (weapon is ItemBoundWeaponBehaviour itemBoundWeapon &&
                    itemBoundWeapon.Item.itemId == "Item_Weapon_Melee_Chainsaw_T01")
                {
                    bulletItemCount *= SingletonData.ChainsawWeaponConfigAsset.Config.bulletCountPerGas;
                }

                mainRoleController.SetBulletIcon(bulletItemId);
                mainRoleController.SetMagazineInfo(weaponWithMagazine.BulletCount, bulletItemCount);

                EventService.Trigger("Anling_BulletCost");
            }
            // 无需弹药的，需要特殊处理，因为它们也有弹药物品的表现。
            else if (weapon is SlingshotBehaviour slingshotBehaviour)
            {
                var valueSlingshot =
                    CharacterService.GetMainPlayerBulletCount();
                var itemId = valueSlingshot == 0
                    ? string.Empty
                    : CharacterService.GetMainPlayerBulletItemId();
                mainRoleController.SetBulletIcon(itemId);
                // 在角色表现上只需关注弹药数量，玩家身上的弹药数量是统一的
                mainRoleController.SetSlingShotBulletCount(valueSlingshot);
            }
            else
            {
                mainRoleController.SetBulletIcon(string.Empty);
                mainRoleController.SetBulletCountEmpty();
            }
        }

        private void OnMainPlayerWeaponEnduranceChanged()
        {
        }

        /// <summary>
        /// 外行星 弹药信息刷新
        /// </summary>
        private void OnPartnerWeaponBulletInfoChanged()
        {
            var value = CharacterService.GetPartnerBulletCount();
            var itemId = value == 0
                ? string.Empty
                : CharacterService.GetPartnerBulletItemId();
            partnerRoleController.SetBulletIcon(itemId);
            // 在角色表现上只需关注弹药数量，玩家身上的弹药数量是统一的
            partnerRoleController.SetSlingShotBulletCount(value);
        }

        /// <summary>
        /// Refreshes only the count; the bullet icon keeps whatever
        /// OnPartnerWeaponBulletInfoChanged last set.
        /// </summary>
        private void OnPartnerBulletCountChanged()
        {
            var value = CharacterService.GetPartnerBulletCount();
            partnerRoleController.SetSlingShotBulletCount(value);
        }

        /// <summary>
        /// The "Bag_Dirty" version of OnPartnerBulletCountChanged; the message is ignored.
        /// </summary>
        private void OnPartnerBulletCountChangedEvent(object[] msg)
        {
            var value = CharacterService.GetPartnerBulletCount();
            partnerRoleController.SetSlingShotBulletCount(value);
        }

        /// <summary>
        /// Runs every FixedUpdate, with no change check in this method. Slot ownership follows
        /// MainPlayerMemberType, so after a swap the icons follow the characters into their new
        /// slots.
        /// </summary>
        private void RefreshEquipmentBuff()
        {
            mainPlayerIconbackIcon.SetIcon(GetMainPlayerEquipmentItem(EquipmentSlotType.Back));
            mainPlayerRaincoatIcon.SetIcon(GetMainPlayerEquipmentItem(EquipmentSlotType.Body));
            mainPlayerMaskIcon.SetIcon(GetMainPlayerEquipmentItem(EquipmentSlotType.Head));
            
            partnerMaskIcon.SetIcon(GetPartnerEquipmentItem(EquipmentSlotType.Head));
            partnerIconbackIcon.SetIcon(GetPartnerEquipmentItem(EquipmentSlotType.Back));
            partnerRaincoatIcon.SetIcon(GetPartnerEquipmentItem(EquipmentSlotType.Body));
        }

        /// <summary>
        /// Returns the normal head sprite for each character and null for any other member type.
        /// </summary>
        private Sprite GetHeadIconSprite(MemberType memberType)
        {
            switch (memberType)
            {
                case MemberType.Anling:
                    return sprite_anlingHeadNormal;
                
                case MemberType.Cody:
                    return sprite_codyNormal;
            }

            return null;
        }

        /// <summary>
        /// The comparison is inclusive: a temperature equal to the cold threshold counts as cold.
        /// </summary>
        private bool CheckCodyTemperatureIsCold()
        {
            var coldTemperature = CharacterTemperatureSystem.GetColdTemperature();
            return CodyService.GetAttributeValue("Temperature") <=
                   coldTemperature;
        }

        /// <summary>
        /// Starts at the enum's default value, so the first call recolours only if the current
        /// state differs from it.
        /// </summary>
        private AnlingVirusState anlingVirusStateCache;

        /// <summary>
        /// Recolours only when the state changes. Both images always get the same colour, and a
        /// state missing from the switch still updates the cache while leaving the colours
        /// unchanged.
        /// </summary>
        public void CheckAnlingVirus()
        {
            // 触发SL时关闭该功能
            if (CharacterService.GetMainPlayer() == null)
                return;

            // The state is read from MotherPerformStateService, while HeartBeat reads
            // MotherStateService.
            var currentVirusValue = MotherPerformStateService.GetMotherVirusState();
            if (currentVirusValue == anlingVirusStateCache) return;
            anlingVirusStateCache = currentVirusValue;
            switch (currentVirusValue)
            {
                case AnlingVirusState.Virus1:
                    imgVirus2.color = imgVirus.color = motherPerformStateConfig.colorVirus_1_0;
                    break;
                case AnlingVirusState.StartEffect:
                    imgVirus2.color = imgVirus.color = motherPerformStateConfig.colorVirus_1_1;
                    break;
                case AnlingVirusState.Virus2:
                    imgVirus2.color = imgVirus.color = motherPerformStateConfig.colorVirus_2_0;
                    break;
                case AnlingVirusState.PhaseChange:
                    imgVirus2.color = imgVirus.color = motherPerformStateConfig.colorVirus_2_1;
                    break;
                case AnlingVirusState.Virus3:
                    imgVirus2.color = imgVirus.color = motherPerformStateConfig.colorVirus_3_0;
                    break;
                case AnlingVirusState.Virusing:
                    imgVirus2.color = imgVirus.color = motherPerformStateConfig.colorVirus_3_1;
                    break;
            }
        }

        /// <summary>
        /// The three bools follow the character only when the main player implements
        /// IMainPlayerAnling. For any other main player, all three are forced false so the animator
        /// does not keep a stale state. BeforeMad is read from AnlingService, not from the
        /// parameters.
        /// </summary>
        public void SetHeartBeat(bool isMad, bool isWeak)
        {
            var anling = CharacterService.GetMainPlayer();
            if (anling is IMainPlayerAnling)
            {
                animator_heat.SetBool("Mad", isMad);
                animator_heat.SetBool("BeforeMad",
                    AnlingService.GetNightMadState() == NightMadStateType.BeforeMad);
                animator_heat.SetBool("Beat", isWeak);
            }
            else
            {
                animator_heat.SetBool("Mad", false);
                animator_heat.SetBool("Beat", false);
                animator_heat.SetBool("BeforeMad", false);
            }
        }

        /// <summary>
        /// Compares by enum order, so this depends on the declaration order of AnlingVirusState.
        /// States at or before StartEffect return early. The virus heartbeat clip is played only
        /// while the "Mad" flag is off.
        /// </summary>
        public void HeartBeat()
        {
            var currentVirusValue = MotherStateService.GetAnlingVirusState();

            if (currentVirusValue <= AnlingVirusState.StartEffect)
                return;

            if (!animator_heat.GetBool("Mad"))
                animator_heat.Play("HUDanim_roleUI_HeartBeat_Virus");
        }


        /// <summary>
        /// The last seen before-mad state; it stays unchanged while the main player isn't Anling.
        /// </summary>
        private bool lateNightCache;

        /// <summary>
        /// Fires only on the transition into BeforeMad, so the subtitle appears once per entry
        /// rather than every tick. Leaving BeforeMad resets the cache so the next entry fires
        /// again.
        /// </summary>
        private void CheckLateNightSubtitle()
        {
            var anling = CharacterService.GetMainPlayer();
            if (anling != null && anling is IMainPlayerAnling)
            {
                var lateNightCacheNew = AnlingService.GetNightMadState() == NightMadStateType.BeforeMad;
                if (lateNightCacheNew != lateNightCache)
                {
                    lateNightCache = lateNightCacheNew;
                    if (lateNightCacheNew)
                    {
                        TryLateNightSubtitle();
                    }
                }
            }
        }

        /// <summary>
        /// Builds a subtitle from the translated "UI/Tip/Mom_Enter_TooLate" text with a timer value
        /// of 5.
        /// </summary>
        private void TryLateNightSubtitle()
        {
            UIService.GetSubtitleBuilder()
                .WithContent(Language.GetTheTranslation("UI/Tip/Mom_Enter_TooLate"))
                .WithTimer(5)
                .Build();
        }

        /// <summary>
        /// Entry 0 of roleAttributes always goes to the main slot and entry 1 to the partner slot.
        /// The third argument marks the main slot. Member types other than Anling and Cody leave
        /// both controllers as they were.
        /// </summary>
        private void SetupRoleControllers()
        {
            var mainPlayerType = WorldService.GetMainPlayerType();

            if (mainPlayerType == MemberType.Anling)
            {
                mainRoleController.SetupRoleController(roleAttributes[0].transform, MemberType.Anling, true);
                partnerRoleController.SetupRoleController(roleAttributes[1].transform, MemberType.Cody, false);
            }
            else if (mainPlayerType == MemberType.Cody)
            {
                mainRoleController.SetupRoleController(roleAttributes[0].transform, MemberType.Cody, true);
                partnerRoleController.SetupRoleController(roleAttributes[1].transform, MemberType.Anling, false);
            }
        }
    }
}
