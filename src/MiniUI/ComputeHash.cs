/*
 * Declares shared contracts with no behaviour of their own: enums, flag sets, constants, small
 * data structs, delegates and interfaces used across the MiniUI and Undying namespaces. Unity can
 * store the [Serializable] structs in serialized fields. The plain structs are copied on every
 * assignment, so a copy taken out of a collection does not write back. Several enums give a second
 * name to an existing value, and the two names then compare equal. The interfaces only state what
 * implementers must provide: key and page navigation callbacks, hurt, trap, push and projectile
 * hooks, event listeners, and the data that enemies and NPCs expose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

namespace MiniUI
{
    /// <summary>
    /// Selects the fill order of a button grid: RowMajor fills a row before moving to the next, and
    /// ColumnMajor fills a column first.
    /// </summary>
    public enum ButtonLayoutMajorAxis
    {
        RowMajor,
        ColumnMajor
    }

    /// <summary>
    /// Given the candidate button index, returns the bool that decides whether the selection may
    /// move there.
    /// </summary>
    public delegate bool CanChangeButton(int newIdx);

    /// <summary>
    /// One callback per UI key action; navigation passes its x and y directions as ints.
    /// </summary>
    public interface IUIKeyControl
    {
        void OnSubmitButton();

        void OnCancelButton();

        void OnNavigateButton(int dirx, int diry);

        void OnResetButton();

        void OnApplyButton();
    }

    /// <summary>
    /// Stands apart from IUIKeyControl rather than extending it, so a type that also needs page
    /// navigation and the R button implements both interfaces.
    /// </summary>
    public interface IUIKeyControlEx
    {
        void OnPageNavigateButton(int dirx, int pageButtonsType);

        void OnRButton();
    }

    /// <summary>
    /// Receives the HorverButton that lost selection.
    /// </summary>
    public delegate void OnButtonUnSelected(HorverButton button);

    /// <summary>
    /// Passes the current option index, the Text to write the option's value into, and a flag for
    /// whether the call happens during initialization.
    /// </summary>
    public delegate void OptionSwitchedDelegate(int curIndex, UnityEngine.UI.Text textOptionValue, bool isInit);

    /// <summary>
    /// Serializable so Unity can keep page entries in inspector fields; PrefabAsset is an
    /// Addressables AssetReference, not a direct prefab link, so the prefab has to be loaded
    /// through Addressables before use.
    /// </summary>
    [Serializable]
    public struct UIPageInfo
    {
        public string PageId;

        public UnityEngine.AddressableAssets.AssetReference PrefabAsset;

        public bool Cached;
    }
}

namespace Undying
{
    public enum AnlingLocomotionType
    {
        Normal,
        Hunting,
        Mad,
        Stun
    }

    /// <summary>
    /// A struct, so each result is passed by copy, and its only field defaults to false.
    /// </summary>
    public struct AttackTargetResult
    {
        public bool DestroyTarget;
    }

    public enum AvailableSelectDirection
    {
        None,
        Left,
        Right,
        Both
    }

    /// <summary>
    /// Bit flags where each category is its own power of two, so categories combine with | and are
    /// tested with &amp; or HasFlag. All is -1, which has every bit set and so contains each listed
    /// flag and any added later, while none (0) contains nothing. Example: food | med is 2 + 4 = 6.
    /// </summary>
    [Flags]
    public enum BaseTypeWrapper
    {
        none = 0,
        weapon = 1,
        food = 2,
        med = 4,
        tool = 8,
        res = 0x10,
        placement = 0x20,
        All = -1
    }

    public enum BecomeTargetReasonType
    {
        CallAttack,
        CatchAnling,
        AnlingAttack
    }

    public enum BootType
    {
        Developer,
        Test
    }

    /// <summary>
    /// None is value 0, so a zero-initialized camp reads as None.
    /// </summary>
    public enum CampType
    {
        None,
        IronBackGang_Factory,
        IronBackGang_PoliceStation,
        IronBackGang_Prison,
        GangOfPlayer
    }

    /// <summary>
    /// Empty is value 0, the default for a field of this type.
    /// </summary>
    public enum CellType
    {
        Empty,
        Easy,
        Hard
    }

    /// <summary>
    /// NotAccepted shares value 0 with None, so the two compare equal and a zero-initialized state
    /// reads as both.
    /// </summary>
    public enum CharacterCommandState
    {
        None,
        Running,
        Completed,
        Aborted,
        NotAccepted = None
    }

    public enum CodyLocomotionType
    {
        Normal,
        LowState,
        Afraid,
        Sneak,
        Assault,
        Stun,
        HelpPartnerDash
    }

    /// <summary>
    /// Values are explicit and sparse (0, 4, 7), so an int cast from 1 to 3, 5 or 6 gives an
    /// unnamed state that a switch over the named cases misses.
    /// </summary>
    public enum CodyState
    {
        Normal,
        BeCaught = 4,
        Die = 7
    }

    public enum CodyTip
    {
        PressureDown,
        PressureUp,
        LearnSkill,
        TouchHead
    }

    public enum CraftDelegatedTaskSubTaskState
    {
        Waiting,
        Running,
        Finished
    }

    /// <summary>
    /// Running is value 0, so a zero-initialized state already reads as Running, and as its alias
    /// Task.
    /// </summary>
    public enum DelegatedTaskState
    {
        Running,
        Canceled,
        Finished,
        // The task files name the running state Task.
        Task = Running
    }

    /// <summary>
    /// Hit callbacks: OnAttack gets only the hurt box, while OnRaycastHit also gets the RaycastHit
    /// struct by copy.
    /// </summary>
    public interface DetectorUser
    {
        void OnAttack(IHurtBox hurtBox);

        void OnRaycastHit(IHurtBox hurtBox, RaycastHit info);
    }

    public enum DeviceState
    {
        NoPower,
        PowerNotRun,
        PowerAndRunning
    }

    public enum DropType
    {
        DT_ITEM,
        DT_HIDE
    }

    public enum DurableSliderShowType
    {
        Auto,
        Manual
    }

    public enum EnduranceType
    {
        Endurance,
        Freshness,
        Power
    }

    public enum EnemyBodyType
    {
        NormalMale,
        NormalFemale,
        FatMale,
        Child
    }

    /// <summary>
    /// Integer and string command codes for enemies. Being const, the values are compiled into each
    /// caller, so a change reaches other assemblies only after they are rebuilt. The int codes are
    /// listed out of order and skip 5 and 8, so compare against these names instead of assuming a
    /// range.
    /// </summary>
    public static class EnemyCmd
    {
        public const int Fly = 3;

        public const int Break = 4;

        public const int Lose = 6;

        public const int Pushed = 7;

        public const int FoundTarget = 10;

        public const int Blind = 9;

        public const string cmd_hurt = "hurt";

        public const string cmd_stop = "stop";

        public const string cmd_zeroHurtLevelHurt = "zeroHurtLevelHurt";
    }

    public enum EnemyDieAnimType
    {
        Normal,
        TimelineAndDisappear,
        Timeline,
        AnimationAndDisappear,
        OneAnimation
    }

    public interface IBlindable
    {
        void Blind(float time);
    }

    /// <summary>
    /// A boss skill supplies a cooldown, a PlayableDirector, an update hook for the casting phase,
    /// the attack application against an IAttacker, and two separate ways to end: SkillEnd and
    /// Stop.
    /// </summary>
    public interface IBossSkillSetting
    {
        int SkillCD { get; }

        UnityEngine.Playables.PlayableDirector GetDirector();

        void OnUpdate_SkillCasting();

        void ApplyAttack(IAttacker atker);

        void SkillEnd();

        void Stop();
    }

    /// <summary>
    /// Two action hooks keep work run at once apart from work run after the dialogue completes;
    /// PreConvert is a separate parameterless step.
    /// </summary>
    public interface IConversationInteractOption
    {
        string Text { get; }

        string jumpToNode { get; }

        string iconName { get; }

        Action ActionImmediately { get; }

        Action ActionAfterDialogueComplete { get; }

        void PreConvert();
    }

    public interface ICustomizeAttackedSound
    {
        string SoundEventName { get; }

        SearchTargetController SearchTargetController { get; }
    }

    /// <summary>
    /// Supplies spawn and awake positions, the animation names and speeds used for sleeping, waking
    /// and moving, an enemy count, and RemoveEnemy for detaching one enemy.
    /// </summary>
    public interface IEnemyGenerator
    {
        string GetAnimName_Sleep { get; }

        string GetAnimName_Awake { get; }

        string GetAnimName_Move { get; }

        float GetAnimSpeed_Move { get; }

        float GetSpeed_Move { get; }

        Vector3 GetPos_GenPos { get; }

        Vector3 GetPos_AwakePos { get; }

        int GetEnemyCount { get; }

        void RemoveEnemy(Enemy enemy);

        Transform Transform { get; }
    }

    /// <summary>
    /// Read-only view of an enemy's tuning: walk and search animations, detection sets for normal
    /// and rain conditions, attack definitions, delays and range, health, armor, weight, weapons,
    /// equipment and talk groups. Vector2 and Vector2Int members such as AttackDelayTime and
    /// ElbowAttackCounterCountRange each hold two numbers for one setting.
    /// </summary>
    public interface IEnemyRuntimeData
    {
        string FoundWalkAnimId { get; }

        float FoundWalkAnimSpeed { get; }

        string WanderWalkAnimId { get; }

        float WanderWalkAnimSpeed { get; }

        EnemyType EnemyType { get; }

        Vector2 DistanceCtrl { get; }

        float RainWalkFactor { get; }

        float MaxPathLength { get; }

        string AnimName_SearchWalk { get; }

        float AnimSpeed_SearchWalk { get; }

        GetCloseType GetCloseType { get; }

        AttackDefSelectType AttackDefSelectType { get; }

        EnemyAttackDef[] AttackDef { get; }

        EnemyAttackDef[] AttackDefLight { get; }

        string WanderWaitAnimId { get; }

        string AttackDelayGroup { get; }

        Vector2 AttackDelayTime { get; }

        float AttackRange { get; }

        int MaxHp { get; }

        bool NpcFriendly { get; }

        SearchDetect.SearchDetectorInfo[] DetectsInRain { get; }

        SearchDetect.SearchDetectorInfo[] Detects { get; }

        float Weight { get; }

        string[] WeaponIds { get; }

        EnemyEquipSlotData[] EnemyEquipData { get; }

        NPCData_TalkGroup LostTalkSelfGroup { get; }

        NPCData_TalkGroup FoundCallFriendTalkGroup { get; }

        Vector3[] SpeedDataArray { get; }

        string EnemyId { get; }

        Vector3 AttackDetectorSize { get; }

        Vector3 AttackDetectorPos { get; }

        float Armor { get; }

        SearchDetectFields DetectFields { get; }

        Vector3 DropWeaponEndurenceRange { get; }

        NPCData_TalkGroup DownTalkSelfGroup { get; }

        string AnimName_FoundTarget { get; }

        Vector2Int ElbowAttackCounterCountRange { get; }

        float ElbowAttackCounterClearTime { get; }
    }

    public interface IHoldHandsInitiator
    {
        Transform GetHoldHandAnchor();

        bool WantHoldHands { get; }
    }

    /// <summary>
    /// Extends IHurtBox with access to the AttackDetector behind it.
    /// </summary>
    public interface IHurtBoxOld : IHurtBox
    {
        AttackDetector GetDetector { get; }
    }

    /// <summary>
    /// Adds a CanBeCaughtByInsect query on top of the catcher-target and existence contracts.
    /// </summary>
    public interface IInsectCatchTarget : ICatcherTarget, IExistable
    {
        bool CanBeCaughtByInsect { get; }
    }

    public interface IKnifeOwner
    {
        bool HaveKnife { get; }
    }

    /// <summary>
    /// Aggregates the player, character, life and destructible contracts and adds the main
    /// character's actions: cooking and water cleaning that return a CraftResult paired with a
    /// string, assaults, aiming, carousel pushing, temporary weapons, attack hit checks and the
    /// lock-on target.
    /// </summary>
    public interface IPlayerControlledMainCharacter : IMainPlayer, Undying.GameCharacter.Player.IPlayer, Undying.GameCharacter.ICharacter, ILife, IDestructible
    {
        (CraftResult, string) Cook(GameObject cookPlatformObj, bool usePower);

        (CraftResult, string) CleanWater(GameObject cookPlatformObj, bool usePower);

        void SneakingAssault();

        bool CanStalkingAssault(bool ignoreLockOn);

        float AssistAimingRadius { get; }

        bool Aiming { get; }

        event Action OnWeaponChanged;

        void EnterPushCarousel(GameObject go);

        void ExitPushCarousel();

        void PushCarousel();

        GameObject CreateTempWeapon(string weaponId);

        bool CheckAttackShouldHit(IAttackTarget attackTarget);

        void HandleWeaponAttackTarget(WeaponBehaviour weapon, IAttackTarget attackTarget, Vector3 hitPos, float additionalDamageFactor);

        WeaponBehaviour Weapon { get; }

        bool IsBusy { get; }

        IAimTarget LockOnTarget { get; }
    }

    /// <summary>
    /// SetProjectile takes the attacker and the start and end points. One FireProjectile overload
    /// takes only hit and ground-hit callbacks, and the other two take the user, the weapon data
    /// and a start point, plus either a direction and distance or an end point.
    /// </summary>
    public interface IProjectile
    {
        void SetProjectile(IAttacker atker, Vector3 startPos, Vector3 endPos);

        void FireProjectile(Action hitAction, Action hitGroundAction);

        void FireProjectile(Undying.GameCharacter.ICharacter _user, EnemyWeaponData _weaponData, Vector3 _startPos, Vector3 _dir, float _distance);

        void FireProjectile(Undying.GameCharacter.ICharacter _user, EnemyWeaponData _weaponData, Vector3 startPos, Vector3 endPos);

        void SetDamage(float damageValue, float pushBackForce);
    }

    public interface IPushTarget
    {
        void OnBePushedStart();

        void OnBePushed();
    }

    public interface IPusher
    {
        void OnPushStart();
    }

    public interface ISearchDetectorProvider
    {
        SearchDetect GetSearchDetector { get; }
    }

    public interface ISearchTargetUserProvider
    {
        SearchTargetUser GetSearchTargetUser();
    }

    public interface ISkillConditionHandler
    {
        string GetDescription(string counterId);

        bool CheckConditionMeet(string counterId);
    }

    public interface ISkillDescriptionProvider
    {
        string GetDescription(int level);
    }

    public interface ISlotParent
    {
        void OnSlotDragBegin(GameObject slotObj);

        void OnSlotDragEnd(GameObject slotObj);
    }

    public interface ISlowMotion
    {
        float AnimationSpeedScale { get; }

        void SlowMotion(float time);
    }

    public interface ISpeaker
    {
        bool CanSpeak { get; }
    }

    /// <summary>
    /// CanTrap is a query separate from Trap, so eligibility and capture are two calls; Trap
    /// receives the TrapBehaviour, and Release takes no argument.
    /// </summary>
    public interface ITrapTarget : IExistable
    {
        bool CanTrap { get; }

        void Trap(TrapBehaviour trap);

        void Release();
    }

    public interface ITravelHandler
    {
        bool TryHandle(string toLocationId, bool costTime, Action closeDialogMap);
    }

    public interface IUpdater
    {
        void PerSixtyTick();
    }

    public interface IUpgradeAnimator
    {
        void Play();

        float Progress { get; }

        void Stop();
    }

    public interface IUseable
    {
        bool CanUse { get; }

        void Use();
    }

    /// <summary>
    /// PassTime takes an unsigned amount, so a negative elapsed time cannot be passed.
    /// </summary>
    public interface IWaterSource
    {
        WaterRefillCondition RefillCondition { get; }

        void PassTime(uint time);
    }

    /// <summary>
    /// Combines magazine queries with the Reload, CostBullet and ClearWeaponBullet actions;
    /// OnMagazineChanged gives subscribers a parameterless notification.
    /// </summary>
    public interface IWeaponWithMagazine
    {
        bool MagazineEmpty { get; }

        bool MagazineFull { get; }

        int BulletCount { get; }

        int MagazineCapacity { get; }

        string BulletItemId { get; }

        event Action OnMagazineChanged;

        void Reload();

        void CostBullet();

        void ClearWeaponBullet();
    }

    public interface IWorkAction
    {
        GameObject TargetGameObject { get; }
    }

    public interface IWorldMap
    {
        string SpawnPointId { get; }

        bool NeedCheckLeaveCondition { get; }
    }

    /// <summary>
    /// Takes a single int argument and returns nothing.
    /// </summary>
    public delegate void InteractAction(int obj);

    public enum InventoryState
    {
        Normal,
        Pick,
        OptionMenu,
        PlatformUpgradePanel,
        FirstUsePanel
    }

    /// <summary>
    /// Serializable, so language entries can be edited in the inspector.
    /// </summary>
    [Serializable]
    public struct LanguageSetting
    {
        public GameLanguage LanguageID;

        public string LanguageName;

        public bool Used;
    }

    [Serializable]
    public struct LegacyInputButton
    {
        public ButtonDefine define;

        public Sprite normalSprite;

        public Sprite holdSprite;
    }

    /// <summary>
    /// Flag values 1 and 2 combine to 3 for both. No member is zero, so
    /// default(LocationInformationType) is an unnamed value that holds neither flag.
    /// </summary>
    [Flags]
    public enum LocationInformationType
    {
        Distance = 0x01,
        Direction = 0x02,
    }

    public enum LoopMode
    {
        Alway,
        Count
    }

    /// <summary>
    /// A plain struct, so a copy read from a list or array does not write back changes to the
    /// original.
    /// </summary>
    public struct MaterialInfo
    {
        public string itemId;

        public int needCount;

        public int haveCount;
    }

    public enum MotherState
    {
        Normal,
        State1,
        State2,
        Common,
        StandbyAndFirstTime,
        StandbyForSecondTime,
        Gratitude
    }

    public enum NPCAIState
    {
        Normal,
        Exit,
        Attack,
        Escape,
        Alarm
    }

    /// <summary>
    /// Values are implicit except NPCAI_Escape = 4, which makes NPCAI_Enter 5 and leaves 3 without
    /// a name.
    /// </summary>
    public enum NPCAIStateType
    {
        NPCAI_Wait,
        NPCAI_Alarm,
        NPCAI_Exit,
        NPCAI_Escape = 4,
        NPCAI_Enter
    }

    public enum NPCEvents
    {
        NPC_Hurt,
        NPC_Death,
        NPC_Danger,
        NPC_Down,
        NPC_HitByOthers
    }

    /// <summary>
    /// Explicit values: Lone is -50, Wall starts a run at 1 that ends with ConfirmInRandom at 9,
    /// and b is 100; casts from other ints give unnamed tags.
    /// </summary>
    public enum PlotTag
    {
        Lone = -50,
        Wall = 1,
        Sea,
        Air,
        City,
        Home,
        Farm,
        Forest,
        Random,
        ConfirmInRandom,
        b = 100
    }

    public enum RailCartStopperType
    {
        Obstacle,
        Turnout
    }

    /// <summary>
    /// Each range is a Vector2Int, which holds two ints, x and y.
    /// </summary>
    [Serializable]
    public struct RandomItemConfig
    {
        public string itemId;

        public Vector2Int countRange;

        public Vector2Int enduranceRange;
    }

    /// <summary>
    /// Pairs a lightmap index and texture with color and direction textures, all serializable so
    /// they can be stored on components or assets.
    /// </summary>
    [Serializable]
    public struct RemapTexture2D
    {
        public int _originalLightmapIndex;

        public Texture2D _orginalLightmap;

        public Texture2D _lightmapColor;

        public Texture2D _lightmapDir;
    }

    [Serializable]
    public struct RendererInfo
    {
        public Renderer renderer;

        public int LightmapIndex;

        public Vector4 LightmapOffsetScale;
    }

    public enum SearchDetectState
    {
        Normal,
        Focus,
        Active_Search,
        Active_Found,
        Passive,
        Passive_Found
    }

    /// <summary>
    /// Values run from 0 (Player) to 11 (Concealment) in order; the two aliases at the end add no
    /// new numbers.
    /// </summary>
    public enum SearchDetectorUserType
    {
        Player,
        Player_Zombie,
        NPC,
        Animal,
        Enemy_Zombie,
        Enemy_Human,
        Unknown,
        Player_Weak,
        Robot,
        None,
        AttractionProvider,
        Concealment,
        // Names the enemy files use for the enemy kinds.
        Zombie = Enemy_Zombie,
        VolunteeredHuman = Enemy_Human
    }

    public enum SearchSourceType
    {
        Sight,
        Sound,
        Heat,
        Smell,
        Tracking
    }

    /// <summary>
    /// GetDetectingMeList returns a HashSet, so each SearchDetect appears in it at most once.
    /// </summary>
    public interface SearchTargetUser
    {
        int GetCapacity();

        Transform GetTransform();

        HashSet<SearchDetect> GetDetectingMeList();

        SearchDetectorUserType GetSearchTargetUserType { get; }
    }

    public enum ShoutType
    {
        Hei,
        CallAnling
    }

    public enum SkilNoteInventroy
    {
        UI_Status,
        UI_INVENTORY,
        UI_SKILL
    }

    /// <summary>
    /// Flags where All is 3, meaning Junk | PaperBag only; OnGround (4) lies outside All, so an
    /// &amp; test of All against OnGround gives zero. Example: Junk | OnGround is 5.
    /// </summary>
    [Flags]
    public enum StorageSpotModelType
    {
        Undefined = 0,
        Junk = 1,
        PaperBag = 2,
        All = 3,
        OnGround = 4
    }

    public enum SurvivalBookItemType
    {
        food,
        medicine,
        weapon,
        tool,
        res,
        misc
    }

    /// <summary>
    /// A class, unlike the structs here, so instances are shared by reference and their fields
    /// start as null, 0 or false until set.
    /// </summary>
    public class SymptomIconInfo
    {
        public string _name;

        public string additionalEffect;

        public int positiveSymptomDuration;

        public string additionalEffect_description;

        public Sprite additionalEffect_image;

        public string symptom;

        public int symptomDuration;

        public string symptom_description;

        public Sprite symptom_image;

        public SymptomLevelType level;

        public string categoryType;

        public int immuLastCount;

        public bool effectRemoved;

        public Effect Effect;
    }

    public enum TalkType
    {
        YarnConversation,
        BubbleTalk,
        // The talk interaction names the default (conversation) talk OverheadTalk.
        OverheadTalk = YarnConversation
    }

    public enum TaskPassedConditionType
    {
        WinsCounter,
        LoseCounter,
        GameCounter,
        NpcWealthChanged
    }

    public enum TileType
    {
        CantArrive,
        PrePlace,
        PlayerPlace,
        Start
    }

    public enum UIMapControlType
    {
        None,
        MiniMap,
        BigMap_Normal,
        BigMap_Travel,
        BigMap_Placement
    }

    public enum UINoteBookControlType
    {
        None,
        SurvivalBook_Item,
        SurvivalBook_Bench,
        NoteBook,
        TrickBook,
        Tutorial
    }

    public enum UI_Platform
    {
        Console,
        PC,
        Mobile
    }

    /// <summary>
    /// None shares value 0 with Always, so a zero-initialized condition reads as Always.
    /// </summary>
    public enum WaterRefillCondition
    {
        Always,
        Rain,
        Never,
        None = Always
    }

    public enum WorkType
    {
        Disassemble,
        Mend,
        Enhance
    }

    public enum ZombieAnlingResponseType
    {
        Escape,
        Alert,
        Attack,
        Scared,
        Worry
    }

    public enum ZombieEventType
    {
        PeaceNight,
        ZombieInfestation,
        DefendSuccessAndBreakWindow,
        DefendSuccess
    }
}

namespace Undying.Achievement
{
    /// <summary>
    /// AddRecord and SetRecordCount both change a record by its string id; OnRecordCountReach hands
    /// a string to its subscribers.
    /// </summary>
    public interface IAchievementDataLayer
    {
        void Initialize();

        void AddRecord(string achievementId);

        void SetRecordCount(string id, int count);

        event Action<string> OnRecordCountReach;
    }
}

namespace Undying.Actor
{
    /// <summary>
    /// Several members are settable, so callers write progress, water, the finished flag and the
    /// reclaim flag back through this interface; times such as ReclaimStartHour and
    /// LastUpdateProgressTime are unsigned.
    /// </summary>
    public interface IPlantPlatform
    {
        bool Planted { get; }

        bool NeedReclaimed { get; }

        bool HasReclaimed { get; set; }

        uint ReclaimStartHour { get; }

        bool Finished { get; set; }

        float Progress { get; set; }

        uint LastUpdateProgressTime { get; set; }

        float QuantityOfWater { get; set; }

        string PlantId { get; }

        bool NeedWatering { get; }

        float GrowthRateOfDrought { get; }
    }

    public enum OpenStorageSpotAnimationType
    {
        Stand,
        Crouch
    }

    public enum PlacementType
    {
        Trap,
        Robot
    }

    public enum RecipeType
    {
        Cook,
        CleaningWater,
        Grinding
    }

    public enum SearchAnimationType
    {
        Crouch,
        Stand
    }

    public enum TheftEventType
    {
        PeaceDay,
        DefendSuccessAndBreakDefense,
        DefendSuccess,
        DefendFailEventCodyStayHome,
        DefendFail,
        Null
    }

    public enum UpgradeOption
    {
        Efficiency,
        Utilization
    }
}

namespace Undying.EventBus
{
    /// <summary>
    /// Arguments are positional and typed as object, so a handler casts each GetArg result to the
    /// type it expects, and value types come back boxed.
    /// </summary>
    public interface IEvent
    {
        string Name { get; }

        int ArgCount { get; }

        object GetArg(int index);
    }

    /// <summary>
    /// Derives from the non-generic IEventListener, so listeners of any T can be held through that
    /// common type while Handle still receives a typed body.
    /// </summary>
    public interface IEventListener<T> : IEventListener
    {
        void Handle(T eventBody);
    }
}

namespace Undying.GameCharacter
{
    public enum CodyEffectType
    {
        TakeOn,
        Inspiration,
        Enlightenment,
        Socialization,
        Navigation,
        OneHeart
    }

    public interface IAutoRemoveSpecialState
    {
        bool CanRemove { get; }
    }

    /// <summary>
    /// Everything in IPlayerControlledMainCharacter plus IAnling, with notifications for declines,
    /// symptoms and additional effects as they are added or removed.
    /// </summary>
    public interface IMainPlayerAnling : Undying.IPlayerControlledMainCharacter, Undying.IMainPlayer, Undying.GameCharacter.Player.IPlayer, ICharacter, Undying.ILife, Undying.IDestructible, IAnling
    {
        void OnDeclineAdd(Decline declineId);

        void OnSymptomAdd(Undying.Symptom symptomId);

        void OnSymptomRemove(Undying.Symptom symptom);

        void OnAdditionalEffectAdd(AdditionalEffect additionalEffect);

        void OnAdditionalEffectRemove(AdditionalEffect additionalEffect);

        void EnsureNoEquipment();

        void Vomiting();

        void CallPartner();

        bool CanChangeCodyAIWheel { get; }
    }

    /// <summary>
    /// Everything in IPlayerControlledMainCharacter plus ICody, with AppeaseAnling and a
    /// NeedToBeProtected query.
    /// </summary>
    public interface IMainPlayerCody : Undying.IPlayerControlledMainCharacter, Undying.IMainPlayer, Undying.GameCharacter.Player.IPlayer, ICharacter, Undying.ILife, Undying.IDestructible, ICody
    {
        void AppeaseAnling();

        bool NeedToBeProtected { get; }
    }

    public interface INextStateProvider
    {
        SpecialState GetNextState();
    }

    public interface ISymptomEventReceiver
    {
        void OnAdd(Effect effect);

        void OnRemove();
    }

    /// <summary>
    /// RemainTime is unsigned, while ReduceTime takes a signed int.
    /// </summary>
    public interface ITimeSpecialState
    {
        uint RemainTime { get; }

        void ReduceTime(int time);
    }
}

namespace Undying.GameCharacter.Buff
{
    public interface IAreaBuff
    {
        void EnterArea();

        void ExitArea();
    }

    /// <summary>
    /// Pairs a TimeUpdateMode and an UpdateInterval with an accumulated count that implementers
    /// raise one step at a time and can clear.
    /// </summary>
    public interface IIntervalBuff
    {
        TimeUpdateModeType TimeUpdateMode { get; }

        int UpdateInterval { get; }

        int AccumulatedCount { get; }

        void AddOneAccumulatedCount();

        void ClearAccumulatedCount();
    }

    public enum TimeUpdateModeType
    {
        GameTime,
        UnscaleGameTime,
        RealTime
    }
}

namespace Undying.GameCharacter.Symptom
{
    /// <summary>
    /// All versus Any, for whether every condition or at least one must hold.
    /// </summary>
    public enum ConditionType
    {
        All,
        Any
    }
}

namespace Undying.Interaction
{
    public enum HideMode
    {
        Auto,
        Manual,
        DistanceToIcon
    }

    public interface ICareTarget
    {
        void OnCareStart(CareContext careContext);
    }

    /// <summary>
    /// Both methods return IEnumerable, which an implementer may produce lazily with yield, so each
    /// enumeration can run the work again.
    /// </summary>
    public interface ICharacterInteractOptionProvider
    {
        IEnumerable<InteractOptionInstance> GetInteractOptions(IInteractTarget interactTarget);

        IEnumerable<InteractOptionInstance> GetAdditionalInteractOptions(IInteractTarget interactTarget);
    }

    public interface ICraftCommand
    {
        int CraftCount { get; }

        int CraftItemCount { get; }
    }

    public enum InteractOptionType
    {
        Normal,
        CodyHead
    }
}

namespace Undying.MiniGame.RabbitApocalypse
{
    public enum InputDirection
    {
        Down,
        Top,
        Left,
        Right,
        Stop
    }
}

namespace Undying.NPC
{
    public interface INPCAttribute
    {
        string GetName();

        void Init(INPCData data);
    }

    /// <summary>
    /// Start, Stop and Update calls, plus OnEvent, which returns a bool for each NPCEvent.
    /// </summary>
    public interface INPCBehavior
    {
        void Start();

        void Stop();

        bool OnEvent(NPCEvent evt);

        void Update();

        INPCBehaviorData BehaviorData { get; }
    }

    public interface INPCData
    {
        bool IsEnabled();
    }

    public enum NPCActionPointType
    {
        EnterExit,
        Escape,
        Cooking,
        Fishing,
        Crafting
    }

    public struct NPCBehaviorConfig
    {
        public string BehaviourTreePath;
    }

    public enum NPCState
    {
        Alive,
        Dead,
        Zombie
    }
}

namespace Undying.Service
{
    public enum InformType
    {
        PlayerMadStart,
        PlayerMadFinish
    }

    public enum LocationDangerLevel
    {
        Unknown,
        Safe,
        Normal,
        Dangerous,
        VeryDangerous
    }

    /// <summary>
    /// Not marked [Serializable], unlike ZombieSymptomHandleRecord, so Unity does not save it in
    /// serialized fields; OriginInfo is a nested struct that is copied along with it.
    /// </summary>
    public struct ZombieConversionInfo
    {
        public int ExtendedMadTime;

        public int EarlyMadTime;

        public int ReducedHpUpperLimitValue;

        public int RecoverHpPerHour;

        public int ReducedDamageTaken;

        public float ReducedDamagePercent;

        public float IncreasedAttackPowerValue;

        public float IncreasedAttackPowerPercent;

        public ZombieSymptomHandleRecord OriginInfo;
    }

    /// <summary>
    /// Eight int tallies in a serializable struct, so Unity can store it and every assignment
    /// copies all eight.
    /// </summary>
    [Serializable]
    public struct ZombieSymptomHandleRecord
    {
        public int totalSymptomCount;

        public int totalAdditionalEffectCount;

        public int totalBerserkSymptomCount;

        public int totalBerserkAdditionalEffectCount;

        public int totalWillSymptomCount;

        public int totalWillAdditionalEffectCount;

        public int totalBerserkDeclineCount;

        public int totalWillDeclineCount;
    }
}

namespace Undying.Sound
{
    public enum FMODParameter
    {
        Progress,
        Threat
    }
}

namespace Undying.Weather
{
    /// <summary>
    /// weatherUpdateInterval is a compile-time float constant, so other assemblies keep the value
    /// they were built with until they are rebuilt.
    /// </summary>
    public static class RainConstants
    {
        public const float weatherUpdateInterval = 3600f;
    }
}

namespace Undying.World
{
    public enum AnlingChoiceType
    {
        Human,
        Zombie,
        Kill
    }
}
