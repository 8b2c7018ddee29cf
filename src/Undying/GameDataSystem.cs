/*
 * Loads the game's static data when this system starts. The first loaded instance claims the
 * static Instance field. It builds id-keyed lookup tables from several serialized data lists. It
 * then initializes a long series of database assets and publishes them, together with plain config
 * assets, into the static SingletonData fields that the rest of the game reads. Later loads skip
 * all of this while Instance is set. Instance is cleared by OnUnload and by the
 * subsystem-registration hook, so the next load runs the whole sequence again and overwrites every
 * SingletonData field it assigns.
 */
using Cysharp.Threading.Tasks;
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;
using SF;
using Undying.Actor;
using Undying.GameCharacter.Ability;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/GameDataSystem")]
    public class GameDataSystem : GameSystem.GameSystemBase
    {
        /// <summary>
        /// Set by the first OnLoad and used as its guard, so a second loaded instance leaves all
        /// tables and SingletonData fields untouched; cleared by OnUnload and Reload.
        /// </summary>
        public static GameDataSystem Instance;

        /// <summary>
        /// Source list for StateEvent; each list field in this class feeds one lookup property
        /// through CreateGeneralData during OnLoad.
        /// </summary>
        [SerializeField]
        private SDataList stateEventDataList;
        /// <summary>
        /// Null until OnLoad runs, and stays null if the matching list is unassigned, because
        /// CreateGeneralData returns null rather than an empty table in that case; the other
        /// list-backed properties below behave the same way.
        /// </summary>
        public SF._GeneralData<StateEventsData> StateEvent { get; private set; }

        [SerializeField]
        private SDataList catchEventDataList;
        public SF._GeneralData<CatchEventsData> CatchEvent { get; private set; }

        [SerializeField]
        private SDataList plotItemDataList;

        [SerializeField]
        private SDataList enemyAttackDataList;
        public SF._GeneralData<EnemyWeaponData> EnemyAttack { get; private set; }

        [SerializeField]
        private SDataList nPCQuestDataDataList;
        public SF._GeneralData<NPCData_Quest> NPCQuestData { get; private set; }

        [SerializeField]
        private SDataList newNPCDataDataList;

        [SerializeField]
        private SDataList gameEventTalkDataDataList;
        public SF._GeneralData<GameEventTalkData> GameEventTalkData { get; private set; } 

        [SerializeField] 
        private SDataList normalFXDataList;  

        [SerializeField]
        private PlayerConfig playerConfig;

        [SerializeField]
        private NPC_Config npcConfig;
        
        [SerializeField]
        private InteractDatabase interactDatabase;

        [SerializeField]
        private GameSetting gameSetting;

        [SerializeField]
        private EnemyConfig enemyConfig;

        [SerializeField]
        private WeaponDatabase weaponDatabase;

        [SerializeField]
        private CraftPlatformDatabase craftPlatformDatabase;

        [SerializeField]
        private Undying.Item.ItemDatabase itemDatabase;

        [SerializeField]
        private MendableItemDatabase mendableItemDatabase;

        [SerializeField]
        private AbilityEdgeDatabase abilityEdgeDatabase;
        
        [SerializeField]
        private CraftDatabase craftDatabase;

        [SerializeField]
        private Undying.Plants.PlantDatabase plantDatabase;

        [SerializeField]
        private Undying.Item.FoodDatabase foodDatabase;

        [SerializeField]
        private AdditionalCraftDatabase additionalCraftDatabase;

        [SerializeField]
        private Undying.GameCharacter.Attribute.AttributeDatabase attributeDatabase;

        [SerializeField]
        private Undying.GameData.YarnProgramDataBase yarnProgramDataBase;

        [SerializeField]
        private Undying.GameData.BubbleTalkDataBase bubbleTalkDataBase;

        [SerializeField]
        private Undying.UIPopupDatabase uiPopupDatabase;

        [SerializeField]
        private SDataList yarnBranchOptionsDataList;
        /// <summary>
        /// Built from yarnBranchOptionsDataList with the same rules as the other lookup properties:
        /// entries that read back as null are skipped and the rest are keyed by GetId.
        /// </summary>
        public SF._GeneralData<BranchOptionsData> Yarn_BranchOptionsData { get; private set; }

        /// <summary>
        /// The UnityAtoms constant object itself is handed to SingletonData, not a copied float, so
        /// readers get whatever value the asset holds.
        /// </summary>
        [SerializeField]
        private UnityAtoms.BaseAtoms.FloatConstant weaponDamageMultiplierWhenRaining;
        
        [SerializeField]
        private ItemUpgradeDatabase itemUpgradeDatabase;

        [SerializeField]
        private Craft.DisassembleDatabase disassembleDatabase;

        [SerializeField]
        private NpcFriendshipLinkDatabase npcFriendshipLinkDatabase;

        /// <summary>
        /// FormerlySerializedAs lets assets saved under the old field name still load their
        /// reference into this field.
        /// </summary>
        [FormerlySerializedAs("npcTimeBehaviourDatabase")] [SerializeField]
        private NpcDailyBehaviorDatabase npcDailyBehaviorDatabase;

        [SerializeField]
        private NpcDailyFriendshipDatabase npcDailyFriendshipDatabase;
        
        [SerializeField]
        private NpcWeaponRelatedInfoDatabase npcWeaponRelatedInfoDatabase;
        
        [SerializeField]
        private NpcTradeConfigDatabase npcTradeConfigDatabase;

        [SerializeField]
        private NpcTalkConfigDatabase npcTalkConfigDatabase;

        [SerializeField]
        private NPCData_Behavior defaultNpcBehavior;
        
        [SerializeField]
        private NpcTemplateDatabase npcTemplateDatabase;

        [SerializeField]
        private AttributeEdgeDatabase attributeEdgeDatabase;
        
        /// <summary>
        /// Has the same type as bookDatabase further down; OnLoad calls InitDatabase on this field,
        /// while SingletonData.BookDatabase is filled from bookDatabase.
        /// </summary>
        [SerializeField]
        private Undying.Item.SofaGameDataBase_Book sofaGameBookDatabase;
        
        [SerializeField]
        private Undying.Item.MiniGameDataBase_GameCard sofaGameCardDatabase;

        [SerializeField]
        private ZombieCombatDatabase zombieCombatDatabase;

        [SerializeField]
        private Undying.Item.ItemGroupDatabase itemGroupDatabase;

        [SerializeField]
        private Undying.GameCharacter.Buff.CharacterBuffDatabase buffDatabase;

        [SerializeField]
        private TalkGroupDatabase talkGroupDatabase;

        [SerializeField]
        private DungeonResourceConfigDatabase dungeonResourceConfigDatabase;

        [SerializeField]
        private DungeonDatabase dungeonDatabase;

        [SerializeField]
        private LocationDangerLevelConfig locationDangerLevelConfig;

        [SerializeField]
        private AttributeIconConfigAsset attributeIconConfig;
        
        [SerializeField]
        private Undying.Item.PlotCollectionDataBase plotCollectionDataBase;

        [SerializeField]
        private SofaPlayEffectConfigAsset sofaPlayEffectConfig;

        [SerializeField]
        private Undying.Item.SofaGameDataBase_Book bookDatabase;

        [SerializeField]
        private CodyPressureItemDatabase codyPressureItemDatabase;

        [SerializeField]
        private BlueprintDatabase blueprintDatabase;

        [SerializeField]
        private MedicineAntidoteConfigAsset medicineAntidoteConfigAsset;

        [SerializeField]
        private HerbalTeaConfig herbalTeaConfig;

        [SerializeField]
        private MedicineDelayConfigAsset medicineDelayConfigAsset;

        [SerializeField]
        private Undying.Achievement.AchievementDatabase achievementDatabase;
        
        [SerializeField]
        private PlotDatabase plotDatabase;
        
        [SerializeField]
        private SliceConfigAsset sliceConfig;
        
        [SerializeField]
        private WeaponOffsetConfigAsset npcWeaponOffsetConfig;

        [SerializeField]
        private ChainsawWeaponConfigAsset chainsawWeaponConfigAsset;
        
        /// <summary>
        /// Runs at SubsystemRegistration, before any scene loads, so when the editor starts play
        /// mode without a domain reload a leftover Instance from the previous session does not make
        /// OnLoad return early.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        public static void Reload()
        {
            Instance = null;
        }

        #region Load From Resources

        /// <summary>
        /// Order matters only in that each database's InitDatabase call comes before its
        /// SingletonData assignment, so code reading SingletonData after this method sees filled
        /// databases.
        /// </summary>
        protected override void OnLoad()
        {

            // An already claimed Instance means another object did the loading, so this one
            // returns without building or publishing anything.
            if (Instance!=null)
            {
                return;
            }

            // Instance is set before any table is built, so if a later step throws, Instance stays
            // set and further loads still skip.
            Instance = this;
             
            StateEvent = CreateGeneralData<StateEventsData>(stateEventDataList);
            CatchEvent = CreateGeneralData<CatchEventsData>(catchEventDataList);
            EnemyAttack = CreateGeneralData<EnemyWeaponData>(enemyAttackDataList);
            NPCQuestData = CreateGeneralData<NPCData_Quest>(nPCQuestDataDataList);
            GameEventTalkData = CreateGeneralData<GameEventTalkData>(gameEventTalkDataDataList);
            Yarn_BranchOptionsData = CreateGeneralData<BranchOptionsData>(yarnBranchOptionsDataList);

            //单个Scriptable Object
            SingletonData.PlayerConfig = playerConfig;
            // Config assets that have no InitDatabase step are published directly as serialized.
            SingletonData.NpcConfig = npcConfig;
            
            // InitDatabase fills the database's internal lookup before the reference becomes
            // visible through SingletonData.
            this.interactDatabase.InitDatabase();
            SingletonData.InteractDatabase = this.interactDatabase;

            
            SingletonData.GameSetting = this.gameSetting;

            SingletonData.EnemyConfig = this.enemyConfig;
            this.weaponDatabase.InitDatabase();
            SingletonData.WeaponDatabase = this.weaponDatabase;

            this.craftPlatformDatabase.InitDatabase();
            SingletonData.CraftPlatformDatabase = this.craftPlatformDatabase;

            this.itemDatabase.InitDatabase();
            SingletonData.ItemDatabase = this.itemDatabase;

            this.mendableItemDatabase.InitDatabase();
            SingletonData.MendableItemDatabase = this.mendableItemDatabase;

            this.abilityEdgeDatabase.InitDatabase();
            SingletonData.AbilityEdgeDatabase = this.abilityEdgeDatabase;

            this.craftDatabase.InitDatabase();
            SingletonData.CraftDatabase = this.craftDatabase;

            this.plantDatabase.InitDatabase();
            SingletonData.PlantDatabase = this.plantDatabase;
            
            this.foodDatabase.InitDatabase();
            SingletonData.FoodDatabase = this.foodDatabase;

            this.additionalCraftDatabase.InitDatabase();
            SingletonData.AdditionalCraftDatabase = this.additionalCraftDatabase;

            // npcTemplateDatabase is initialized here and again before it is published, so its
            // initialization runs twice per load.
            this.npcTemplateDatabase.InitDatabase();

            this.attributeDatabase.InitDatabase();

            //yarn
            this.yarnProgramDataBase.InitDatabase();
            // The yarn, bubble talk, disassemble, attribute-edge and plot-collection databases are
            // initialized in this method but are not assigned to any SingletonData field here.
            this.bubbleTalkDataBase.InitDatabase();
            
            //ui popup
            Undying.UIPopupDatabase.Instance = this.uiPopupDatabase;
            
            // The constant asset reference is stored, so consumers read its value at use time.
            SingletonData.WeaponDamageMultiplierWhenRaining = this.weaponDamageMultiplierWhenRaining;

            this.itemUpgradeDatabase.InitDatabase();
            SingletonData.ItemUpgradeDatabase = this.itemUpgradeDatabase;

            this.disassembleDatabase.InitDatabase();

            this.attributeEdgeDatabase.InitDatabase();
            // sofaGameCardDatabase is initialized here and again a few steps later; neither call
            // publishes it to SingletonData.
            this.sofaGameCardDatabase.InitDatabase();

            this.npcFriendshipLinkDatabase.InitDatabase();
            SingletonData.NpcFriendshipLinkDatabase = this.npcFriendshipLinkDatabase;

            // Published without an InitDatabase call in this method, like the item group, dungeon
            // resource and book databases below.
            SingletonData.NpcDailyBehaviorDatabase = this.npcDailyBehaviorDatabase;
            
            this.npcDailyFriendshipDatabase.InitDatabase();
            SingletonData.NpcDailyFriendshipDatabase = this.npcDailyFriendshipDatabase;

            this.npcWeaponRelatedInfoDatabase.InitDatabase();
            SingletonData.NpcWeaponRelatedInfoDatabase = this.npcWeaponRelatedInfoDatabase;
            
            this.npcTradeConfigDatabase.InitDatabase();
            SingletonData.NpcTradeConfigDatabase = this.npcTradeConfigDatabase;

            this.npcTalkConfigDatabase.InitDatabase();
            SingletonData.NpcTalkConfigDatabase = this.npcTalkConfigDatabase;

            SingletonData.DefaultNPCBehavior = this.defaultNpcBehavior;
            
            this.npcTemplateDatabase.InitDatabase();
            SingletonData.NpcTemplateDatabase = this.npcTemplateDatabase;
            
            this.sofaGameBookDatabase.InitDatabase();
            this.sofaGameCardDatabase.InitDatabase();
            this.zombieCombatDatabase.InitDatabase();
            SingletonData.ZombieCombatDatabase = this.zombieCombatDatabase;
            
            SingletonData.ItemGroupDatabase = this.itemGroupDatabase;

            this.buffDatabase.InitDatabase();
            SingletonData.BuffDatabase = this.buffDatabase;

            this.talkGroupDatabase.InitDatabase();
            SingletonData.TalkGroupDatabase = this.talkGroupDatabase;

            SingletonData.DungeonResourceConfigDatabase = this.dungeonResourceConfigDatabase;

            this.dungeonDatabase.InitDatabase();
            SingletonData.DungeonDatabase = this.dungeonDatabase;

            SingletonData.LocationDangerLevelConfig = this.locationDangerLevelConfig;
            SingletonData.AttributeIconConfig = this.attributeIconConfig;

            this.plotCollectionDataBase.InitDatabase();

            SingletonData.SofaPlayEffectConfig = this.sofaPlayEffectConfig;
            SingletonData.BookDatabase = this.bookDatabase;
            
            this.codyPressureItemDatabase.InitDatabase();
            SingletonData.CodyPressureItemDatabase = this.codyPressureItemDatabase;

            this.blueprintDatabase.InitDatabase();
            SingletonData.BlueprintDatabase = this.blueprintDatabase;
            
            SingletonData.MedicineAntidoteConfigAsset = this.medicineAntidoteConfigAsset;
            
            SingletonData.HerbalTeaConfig = this.herbalTeaConfig;

            SingletonData.MedicineDelayConfigAsset = this.medicineDelayConfigAsset;

            // The achievement database uses Init rather than InitDatabase before being published.
            this.achievementDatabase.Init();
            SingletonData.AchievementDatabase = this.achievementDatabase;

            this.plotDatabase.InitDatabase();
            SingletonData.PlotDatabase = this.plotDatabase;
            
            // The last three assignments are plain config assets; the npc weapon offset field is
            // published under the name HumanWeaponOffsetConfig.
            SingletonData.SliceConfig = sliceConfig;

            SingletonData.HumanWeaponOffsetConfig = npcWeaponOffsetConfig;

            SingletonData.ChainsawWeaponConfigAsset = chainsawWeaponConfigAsset;
        }

        /// <summary>
        /// Only Instance is cleared; the lookup properties and the SingletonData fields keep their
        /// references until a later OnLoad overwrites them.
        /// </summary>
        protected override void OnUnload()
        {
            Instance = null;
        }
        
        /// <summary>
        /// Adds nothing beyond the base behaviour.
        /// </summary>
        protected override void OnApplicationQuit()
        {
            base.OnApplicationQuit();
        }
        /// <summary>
        /// Walks the list by index, reads each entry as T, skips entries that compare equal to null
        /// through Unity's Object equality, and adds the rest keyed by their GetId. For example, a
        /// list of three entries whose second entry is a missing object gives a table with two
        /// entries. The cast through UnityEngine.Object requires each entry read back to be a Unity
        /// object.
        /// </summary>
        private SF._GeneralData<T> CreateGeneralData<T>(SDataList dataList) where T: IGameData
        {
            // An unassigned list yields null, not an empty table, so callers of the lookup
            // properties must handle null.
            if (dataList == null)
                return null;

            SF._GeneralData<T> result = new SF._GeneralData<T>();
            for (int i = 0; i < dataList.Count; i++)
            {
                T data = dataList.Get<T>(i);
                if ((UnityEngine.Object)(object)data == null) continue;
                string key = data.GetId();
                result.Dict.Add(key, data);
            }
            return result;
        }
        #endregion
    }
}
