/*
 * Holds the whole saved state of one play-through. That state includes levels and their actors,
 * map locations, characters, timers, counters, blueprints, travel progress and story flags, and is
 * reached through the static Instance. Actors are stored per level, keyed by Guid. Callers are
 * expected to check ContainLevel or ContainActor first, because the GetActor overloads index the
 * dictionaries directly. Many properties create their backing object on first read, so values that
 * load as null from a save still hand back a usable object. Subclasses supply the main-player
 * choice by overriding MainPlayer and SetMainCharacter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Undying.Achievement;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using Undying.Weather;
using UnityEngine;

namespace Undying.World
{
    [Serializable]
    public class GameWorldBase : IWorld
    {
        private static GameWorldBase _instance;
        public static GameWorldBase Instance { get => _instance; set => _instance = value; }
        /// <summary>
        /// Runs at SubsystemRegistration, before scenes load, and clears the static world. Without
        /// it, a world from a previous play session would survive when domain reload is disabled.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Reload()
        {
            _instance = null;
        }

        public int serializedVersion;
        [HideInInspector]public List<IActor> GlobalActors = new List<IActor>();
        public Dictionary<string,WorldLocation> locations = new Dictionary<string,WorldLocation>();
        public Dictionary<string,Level> levels = new Dictionary<string, Level>();
        public Dictionary<string, string> preferredGroupItemDic = new Dictionary<string, string>(); // 黑名单组的首选物品映射
        public Dictionary<string, RTD_Password> passwordDic = new Dictionary<string, RTD_Password>(); // 密码库
        
        public List<ZombieHerd>                      zombieHerds           = new List<ZombieHerd>();
        public List<ZombieHerd>                      storyZombieHerds      = new List<ZombieHerd>();
        public AchievementRecordLibrary              achievementRecordLibrary = new AchievementRecordLibrary();
        public Anling                                anling;
        public Cody                                  cody;
        public RTD_MapSaveData                       MapData;
        /// <summary>
        /// Stored as IActor. If this field ever holds an actor that is not an ElectricityGenerator,
        /// the `as` cast in the property below returns null.
        /// </summary>
        [SerializeField] private IActor homeElectricityGenerator;
        public ElectricityGenerator                  HomeElectricityGenerator => (homeElectricityGenerator ??= new ElectricityGenerator()) as ElectricityGenerator;
        /// <summary>
        /// FormerlySerializedAs lets data saved under the old field name "Blackboard" load into
        /// this private field.
        /// </summary>
        [SerializeField, UnityEngine.Serialization.FormerlySerializedAs("Blackboard")]
        private SimpleBlackboard.Blackboard blackboard;
        public SimpleBlackboard.Blackboard Blackboard
        {
            get
            {
                // A missing blackboard is created and initialised here on first read, so callers
                // such as CheckHasDungeon never see null.
                if (blackboard == null)
                {
                    blackboard = new SimpleBlackboard.Blackboard();
                    blackboard.EnSureInit();
                }
                return blackboard;
            }
        }

        public long                                  SaveTimeLong;
        public uint                                  timeTick;
        public RTD_NoteBooks                         noteBooks;
        public RTD_CodyAffectionEvent                affectionEvent;
        public TrackingBase                          trackingInfo;
        public Dictionary<string, bool>              dicoveredItem;
        public StatisticsLibrary                     statisticsLibrary = new StatisticsLibrary();
        public Dictionary<string, Vector2Int>        map = new Dictionary<string, Vector2Int>();
        public uint                                  nightOutsideTime;
        public uint                                  separationTime;
        public uint                                  backyardZombieExistTime;
        public List<string>                          hasUnlockedLocations = new List<string>();
        public List<LocationInformation>             locationInformationList = new List<LocationInformation>();
        public string                                saveId;
        public List<Vector2Int>                      passedLocation = new List<Vector2Int>();
        public uint                                  leaveHomeTime;
        [SerializeField]
        private RTD_Cat _catSave;
        public List<string>                          readPlot = new List<string>();
        public List<string>                          unCertainReadPlot = new List<string>();
        public bool                                  isFromSleep;
        public float                                 sleepTime;
        public string                                sleepLevelId;
        public bool                                  showRescueDay;
        public List<KeyInfomationData>               _keyDatasOnShow = new List<KeyInfomationData>();
        public List<KeyInfomationData>               _keyDatasHaveShown = new List<KeyInfomationData>();
        public uint                                  lastTravelTimeStamp;
        [SerializeField]
        private TravelEnumerator _travel;
        public CommonInventory               commonInventory;
        public int accumulatedTravelDistance;
        public RTD_NPCTable                          npcTable;
        public StorylineSaveData                     storyline;
        [SerializeField] WorldSetting                worldSetting;
        [Obsolete]public int                                  difficultyLevel;
        public IActor mineRailCart;
        public IActor mineRailCartCabin;
        // 地监关卡
        public int mapSeed;
        
        /// <summary>
        /// With no car yet, a new one with five empty item slots is built on first access.
        /// </summary>
        public PlayerCar                             Car
        {
            get
            {
                if (playerCar == null)
                {
                    InitializeCar(5);
                }

                return playerCar;
            }
        }

        public int globalDungeonRefreshRemainTime;
        public List<MapDungeon> dungeons;
        [SerializeField] PlayerCar playerCar;

        [SerializeField] List<Counter> counters;
        [SerializeField] public float BELNEZACountDownTime;
        [SerializeField] public int usedSkillPt;

        [SerializeField] private List<Countdown> countdowns;

        [SerializeField] private List<string> blueprints;
        /// <summary>
        /// Creates an empty list on first read so the read-only view is never null.
        /// </summary>
        public IReadOnlyList<string> Blueprints => blueprints ??= new List<string>();

        public TravelEnumerator Travel => _travel;

        public List<Counter> Counters
        {
            get
            {
                if (counters == null)
                    counters = new List<Counter>();
                return counters;
            }
        }

        public ItemInfo[] InheritItems;

        public List<Countdown> Countdowns
        {
            get
            {
                if (countdowns == null)
                    countdowns = new List<Countdown>();
                return countdowns;
            }
        }

        /// <summary>
        /// Creates the affection event record on first read when the save held none.
        /// </summary>
        public RTD_CodyAffectionEvent GetAffectionEvent => affectionEvent ?? (affectionEvent = new RTD_CodyAffectionEvent());

        public RTD_Cat CatSave => _catSave ?? (_catSave = new RTD_Cat());
        public WorldSetting WorldSetting => worldSetting;

        /// <summary>
        /// Only has a getter and is never assigned in this class, so the base world reports the
        /// default MemberType; the story world overrides it.
        /// </summary>
        public virtual MemberType MainPlayer { get; }
        
        public bool ContainLevel(string levelId)
        {
            if (!levels.ContainsKey(levelId))
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// A level whose id is already present is logged and ignored, so the first registered level
        /// object is kept.
        /// </summary>
        public void AddLevel(Level level)
        {
            var levelId = level.GetLevelId();
            if (levels.ContainsKey(levelId))
            {
                Debug.LogError($"World已经包含Level:{levelId}");
                return;
            }
            levels.Add(levelId,level);
        }
        
        /// <summary>
        /// Checks the level first, so an unknown level id returns false rather than throwing.
        /// </summary>
        public bool ContainActor(string levelId, Guid serializeId)
        {
            if (!levels.ContainsKey(levelId))
            {
                return false;
            }

            if (!levels[levelId].HasActor(serializeId))
            {
                return false;
            }

            return true;
        }
        
        
        /// <summary>
        /// Throws KeyNotFoundException if the level id is missing, or if Level.GetActor cannot find
        /// the Guid. It returns null when the actor exists but is not of type T.
        /// </summary>
        public T GetActor<T>(string levelId, Guid serializeId) where T : class,IActor
        {
            return levels[levelId].GetActor(serializeId) as T;
        }
        
        public IActor GetActor(string levelId, Guid serializeId)
        {
            return levels[levelId].GetActor(serializeId);
        }

        /// <summary>
        /// An actor for an unknown level is logged and dropped rather than creating the level.
        /// </summary>
        public void AddActor(string levelId, IActor actor)
        {
            if (!levels.ContainsKey(levelId))
            {
                Debug.LogError($"LevelId:{levelId} 不存在World中");
                return;
            }
            levels[levelId].AddActor(actor);
        }

        /// <summary>
        /// No-op in the base world; the story world overrides it to switch the playable character.
        /// </summary>
        public virtual void SetMainCharacter(MemberType memberType)
        {
        }

        public void SetTravel(TravelEnumerator info)
        {
            _travel = info;
        }

        public void ClearTravelInfo()
        {
            _travel = null;
        }

        public void ShowRescueDay(bool value)
        {
            showRescueDay = value;
        }

        public void SetWorldSetting(WorldSetting setting)
        {
            worldSetting = setting;
        }

        /// <summary>
        /// Replaces any existing car with a fresh one. It has slotCount empty slots, an actor id
        /// hashed from the string "Car" through Animator.StringToHash, and a newly generated Guid
        /// as its serialized id.
        /// </summary>
        public void InitializeCar(int slotCount)
        {
            List<ItemSlot> itemSlots = new List<ItemSlot>(slotCount);
            for (int i = 0; i < slotCount; i++)
            {
                itemSlots.Add(new ItemSlot());
            }
            playerCar = new PlayerCar
            {
                ActorIdHash = Animator.StringToHash("Car"),
                SerializeIdBytes = Guid.NewGuid().ToByteArray(),
                slots = itemSlots
            };
        }

        /// <summary>
        /// Appends without checking for duplicates, so the same craft id can appear more than once.
        /// </summary>
        public void AddBlueprint(string craftId)
        {
            (blueprints ??= new List<string>()).Add(craftId);
        }

        /// <summary>
        /// The blackboard flag "DisableDungeon" overrides everything and reports no dungeon.
        /// Otherwise it scans dungeons linearly for one whose mapPos equals (i, j).
        /// </summary>
        public bool CheckHasDungeon(int i, int j)
        {
            if (Blackboard.GetBool("DisableDungeon"))
                return false;
            
            var mapPos = new Vector2Int(i, j);
            return dungeons.Any(x => x.mapPos == mapPos);
        }

        public IWorldCharacter Anling => anling;

        public IWorldCharacter Cody => cody;
        
        /// <summary>
        /// Only checks readPlot; ids that are only in unCertainReadPlot count as not taken.
        /// </summary>
        public bool CheckPlotHasTaken(string id)
        {
            return readPlot.Contains(id);
        }
    }
}
