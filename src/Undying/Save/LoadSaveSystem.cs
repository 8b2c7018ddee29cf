/*
 * Owns saving and loading of game worlds and of one public save shared by all worlds. OnLoad
 * installs this object's methods as the implementations behind SaveService, BlackboardService,
 * LevelService, WorldService, PublicSaveService, AnlingService and CodyService, so other systems
 * reach this code through those static services. World files are Odin binary data read and written
 * through PlatformFiles. Every load runs the same pipeline: deserialize, repair missing or stale
 * data, add missing locations, levels and passwords from the data assets, apply version upgrades,
 * then stamp the current version and install the result as GameWorldBase.Instance. Saving first
 * backs up the readable previous file, and new worlds are built from map generation, NPC templates
 * and initial character configs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Sirenix.Serialization;
using Undying.Achievement;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.GameCharacter.Ability;
using Undying.GameCharacter.Attribute;
using Undying.GameCharacter.Buff;
using Undying.Inventory;
using Undying.Item;
using Undying.World;
using UnityAtoms;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Undying.GameSystem;
using Undying.Service;
using Random = UnityEngine.Random;
// ReSharper disable UnassignedField.Global
// ReSharper disable UnusedMember.Local
// ReSharper disable InconsistentNaming

namespace Undying.Save
{
    /// <summary>
    /// 存档系统,负责游戏的存档和读取
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Systems/LoadSaveSystem")]
    public class LoadSaveSystem : GameSystemBase
    {
        /// <summary>
        /// Chapter snapshots keyed by save id. ParseSavePackage fills it from the chapter data
        /// stored inside story worlds, and ClearChapterSave empties it.
        /// </summary>
        public Dictionary<string, StoryModeGameWorld> ChapterSave => chapterSave;
        
        /// <summary>
        /// Set in OnLoad and cleared in OnUnload, so it is only non-null while the system is
        /// loaded.
        /// </summary>
        public static LoadSaveSystem Instance;
        
        /// <summary>
        /// The reads and writes below pass DataFormat.Binary directly rather than this constant.
        /// Changing only this constant therefore does not change the format of files that are
        /// written.
        /// </summary>
        public const DataFormat SaveDataFormat = DataFormat.Binary;
        /// <summary>
        /// Story saves are named saveId plus this extension at the root. The listing methods filter
        /// files by this suffix.
        /// </summary>
        public const string StoryModeExtension = ".storyworld";
        /// <summary>
        /// Endless saves get this extension and live under the "EndlessMode/" directory.
        /// </summary>
        public const string EndlessModeExtension = ".endlessworld";

        /// <summary>
        /// Level templates. GenerateLevels clones them into worlds that lack a level, and the
        /// version-below-6 upgrade re-clones the beach levels from them.
        /// </summary>
        [SerializeField]
        private LevelDataAsset levelData;
        /// <summary>
        /// Per-level item lists that GenerateRandomResourceInLevel scatters across storage spots
        /// when a level is created or regenerated.
        /// </summary>
        [SerializeField]
        private ResourceGeneratorDataAsset resourceGeneratorDataAsset;
        /// <summary>
        /// Source of every location id for GenerateLocations, and of the "Location_Beach" scene
        /// list used by the version-below-6 upgrade.
        /// </summary>
        [SerializeField]
        private LocationDatabase locationDatabase;
        /// <summary>
        /// Initial attribute values. Entry 0 of _members configures anling and entry 1 configures
        /// cody in SetupAnlingAndCody.
        /// </summary>
        [SerializeField]
        private DevSaveData_User characterInitConfig;
        /// <summary>
        /// Password definitions that GeneratePasswords copies into worlds that do not yet hold
        /// them.
        /// </summary>
        [SerializeField]
        private DevSaveData_Password passWorldData;
        /// <summary>
        /// When false, OnDrawGUI returns at once and draws nothing.
        /// </summary>
        [SerializeField]
        private bool drawGUI;
        /// <summary>
        /// Location ids that every newly created world starts unlocked. Story worlds record them in
        /// a dictionary and endless worlds in a list.
        /// </summary>
        [SerializeField]
        private StringValueList defaultUnlockedLocations;
        /// <summary>
        /// Upper bound for endless-mode retries. ParseSavePackage subtracts the world's used
        /// retries from it.
        /// </summary>
        [SerializeField]
        private IntConstant maxRetryCount;
        [SerializeField]
        private CodyService codyService;
        /// <summary>
        /// Passed to SetMainCharacter on every newly created world.
        /// </summary>
        [SerializeField]
        private MemberType defaultMainCharacter;
        /// <summary>
        /// Supplies preset WorldSetting objects by DifficultyType when a world is upgraded or
        /// re-synced to its preset.
        /// </summary>
        [SerializeField]
        private DifficultySystem difficultySystem;
        /// <summary>
        /// Looked up during the version-below-7 upgrade to turn learned ability edges into
        /// experience points.
        /// </summary>
        [SerializeField]
        private AbilityEdgeDatabase abilityEdgeDatabase;
        /// <summary>
        /// Provides the min and max range for each attribute created in SetupAnlingAndCody.
        /// </summary>
        [SerializeField]
        private AttributeDatabase attributeDatabase;
        [SerializeField]
        private ItemIds[] cantInheritItems;
        /// <summary>
        /// Item ids excluded from the items a new world inherits from a previous world.
        /// </summary>
        [SerializeField]
        private ItemId[] cantInheritItemIds;
        /// <summary>
        /// Provides the map generator used for new worlds and the initial car slot count.
        /// </summary>
        [SerializeField]
        private MapSystem mapSystem;

        /// <summary>
        /// Stamped on every deserialized or created world and on the public save.
        /// UpgradeWorldCommon compares the stored value against it before stamping. For example, a
        /// version 6 world runs the below-7, below-8 and below-10 steps and is then set to 10.
        /// </summary>
        private const int CurrentSerializedVersion = 10;
        /// <summary>
        /// Set to true by EnsureWorldLoaded and reported by CheckSavedLoaded. OnUnload resets it.
        /// </summary>
        private bool _saveLoaded;
        /// <summary>
        /// Set to true at the end of a CollectActorBehaviourAndBind run that found the scene's
        /// Content node. Reported by CheckActorBound.
        /// </summary>
        private bool _actorBound;
        /// <summary>
        /// Created in OnLoad and cancelled and dropped in OnUnload.
        /// </summary>
        private CancellationTokenSource _tokenSource;
        private Dictionary<string, StoryModeGameWorld> chapterSave = new Dictionary<string, StoryModeGameWorld>();

        /// <summary>
        /// Subscribes to scene-change and wake-up events, publishes Instance, and wires all service
        /// delegates. After this runs, calls through those services reach this object.
        /// </summary>
        protected override void OnLoad()
        {
            Service.EventService.Register("Change_Scene_Pre", OnPreChangeScene);
            Service.EventService.Register("WakeUp", OnWakeUp);
            Instance = this;
            RegisterServiceImpl();
            _tokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Undoes OnLoad. Both status flags are cleared, so the next OnLoad starts with no save
        /// reported as loaded and no actors reported as bound.
        /// </summary>
        protected override void OnUnload()
        {
            Service.EventService.UnRegister("Change_Scene_Pre", OnPreChangeScene);
            Service.EventService.UnRegister("WakeUp", OnWakeUp);
            Instance = null;
            _saveLoaded = false;
            _actorBound = false;
            _tokenSource?.Cancel();
            _tokenSource = null;
        }
        
        /// <summary>
        /// Gates OnPreChangeScene. When it is false, story-mode scene changes do not record reached
        /// maps or send analytics.
        /// </summary>
        [SerializeField]
        private bool autoExport = true;

        /// <summary>
        /// Debug overlay that labels the current world's game mode in a 100 by 50 area at the
        /// top-left of the screen.
        /// </summary>
        protected override void OnDrawGUI()
        {
            if (!drawGUI)
            {
                return;
            }

            Vector2 pos = new Vector2(0, 0);
            Vector2 size = new Vector2(100f, 50f);
            //设置成目标坐标
            GUILayout.BeginArea(new Rect(pos, size));

            // Nothing is labelled when no world is loaded or the world is of another type. The
            // area is still opened and closed.
            if (GameWorldBase.Instance is StoryModeGameWorld)
            {
                GUILayout.Label("StoryMode");
            }
            else if (GameWorldBase.Instance is EndlessModeGameWorld)
            {
                GUILayout.Label("EndlessMode");
            }
        
            //结束
            GUILayout.EndArea();
        }

        /// <summary>
        /// Only assigns delegates and calls none of them. Several services point to the same method
        /// here, for example SavePublicSave is assigned to both SaveService.PublicSaveImpl and
        /// PublicSaveService.SaveImpl.
        /// </summary>
        private void RegisterServiceImpl()
        {
            #region SaveService

            //保存
            SaveService.SaveCurrentWorldImpl = SaveCurrentWorld;
            // SaveWorld backs up the previous file before writing, so every save made through
            // SaveService gets that backup step.
            SaveService.SaveWorldImpl = SaveWorld;
            // Restores a world file from its ".backup" copy. See RecoverWorldSave.
            SaveService.RecoverWorldSaveImpl = RecoverWorldSave;
            SaveService.ClearMemorySaveImpl = ClearMemorySave;
            // The persistent-save clear maps to ClearAutoSave, which removes only the story-mode
            // "auto" file.
            SaveService.ClearPersistentSaveImpl = ClearAutoSave;
            //针对菜单UI
            SaveService.GetAllSavePackagesImpl = GetAllSavePackages;
            SaveService.GetAllEndlessModeSavePackagesImpl = GetAllEndlessModeSavePackages;
            SaveService.GetAllStoryModeSavePackagesImpl = GetAllStoryModeSavePackages;

            //执行&&结束读取标记
            SaveService.CheckSaveLoadedImpl = CheckSavedLoaded;
            SaveService.CheckActorBoundImpl = CheckActorBound;
            
            //读取
            SaveService.ParseSavePackageImpl = ParseSavePackage;
            SaveService.LoadFromSaveImpl = LoadSavedWorld;
            SaveService.LoadWorldImpl = LoadWorld;
            SaveService.PublicSaveImpl = SavePublicSave;
            
            SaveService.GetPasswordImpl = GetPassword;

            SaveService.DeleteSaveImpl = DeleteSave;
            SaveService.GetCurrentWorldSaveIdImpl = GetCurrentWorldSaveId;
            
            // Lazy entry points. They load or create the public save and the current world only
            // when they are missing.
            SaveService.EnsurePublicSaveLoadedImpl = EnsurePublicSaveLoaded;
            SaveService.EnsureWorldLoadedImpl = EnsureWorldLoaded;
            SaveService.CollectActorBehaviourAndBindImpl = CollectActorBehaviourAndBind;
            // Asks the current story world to snapshot itself as a chapter save.
            SaveService.ChapterSaveImpl = RecordChapterSave;
            #endregion

            #region BlackboardService

            // These read and write the current world's blackboard. The bool getters, SetString and
            // HasString fall back to defaults when no world is loaded. The int, vector and
            // GetString calls need a loaded world.
            BlackboardService.GetBoolImpl = GetBool;
            BlackboardService.SetBoolImpl = SetBool;
            BlackboardService.HasBoolImpl = HasBool;
            BlackboardService.GetStringImpl = GetString;
            BlackboardService.SetStringImpl = SetString;
            BlackboardService.HasStringImpl = HasString;
            BlackboardService.GetIntImpl = GetInt;
            BlackboardService.SetIntImpl = SetInt;
            BlackboardService.HasIntImpl = HasInt;
            BlackboardService.GetVector3Impl = GetVector3;
            BlackboardService.SetVector3Impl = SetVector3;
            BlackboardService.HasVector3Impl = HasVector3;

            // Public bools live on PublicSave's blackboard, so they persist across every world
            // rather than in one save.
            BlackboardService.GetPublicBoolImpl = GetPublicBool;
            BlackboardService.SetPublicBoolImpl = SetPublicBool;
            BlackboardService.HasPublicBoolImpl = HasPublicBool;

            #endregion

            #region LevelService

            // In this class both herd checks evaluate to false and the over-time query returns 0.
            LevelService.CheckLevelShouldDoHerdRefreshImpl = CheckLevelShouldDoHerdRefresh;
            LevelService.CheckLocationJustHasZombieHerdFromSaveImpl = CheckLocationShouldDoHerdRefresh;
            LevelService.GetLevelHerdOverTimeImpl = GetLevelHerdOverTime;

            #endregion

            #region WorldService

            // The two-argument overload fills in SingletonData.NpcTemplateDatabase before building
            // the world.
            WorldService.CreateNewWorldImpl = CreateWorldSaveData;
            WorldService.GetCurrentWorldImpl = GetCurrentWorld;

            #endregion
            
            #region PublicSaveService

            PublicSaveService.SaveImpl = SavePublicSave;
            PublicSaveService.GetHeadSetIdImpl = GetHeadSetId;
            PublicSaveService.SetHeadSetIdImpl = SetHeadSetId;
            PublicSaveService.UnlockEndlessModeImpl = UnlockEndlessMode;
            PublicSaveService.CheckEndlessModeUnlockedImpl = CheckEndlessModeUnlocked;
            PublicSaveService.AddEndlessModeRecordImpl = AddEndlessModeRecord;
            PublicSaveService.GetAllEndlessModeRecordsImpl = GetAllEndlessModeRecords;
            PublicSaveService.DeleteEndlessModeRecordImpl = DeleteEndlessModeRecord;
            PublicSaveService.ReplaceEndlessModeRecordImpl = ReplaceEndlessModeRecord;
            PublicSaveService.CheckHiddenFoodIsRecordedImpl = CheckHiddenFoodIsRecorded;
            PublicSaveService.RecordHiddenFoodImpl = RecordHiddenFood;

            #endregion
            
            #region AnlingService

            // Both level-id accessors read the current world and need GameWorldBase.Instance to be
            // set.
            AnlingService.GetAnlingLevelIdImpl = GetAnlingLevelId;

            #endregion
            
            #region CodyService

            CodyService.GetCodyLevelIdImpl = GetCodyLevelId;
            CodyService.SetCodyLevelIdImpl = SetCodyLevelId;

            #endregion
        }

        public bool CheckSavedLoaded() => _saveLoaded;

        public bool CheckActorBound() => _actorBound;

        /// <summary>
        /// Only story worlds keep chapter snapshots. For any other world type, or when no world is
        /// loaded, the call does nothing.
        /// </summary>
        public void RecordChapterSave()
        {
            if (GameWorldBase.Instance is StoryModeGameWorld story)
            {
                story.RecordChapterSave();
            }
        }

        /// <summary>
        /// Rebuilds the world from the current story world's chapter snapshot using the same
        /// deserialize-and-repair pipeline as a file load. It then starts a loading switch to the
        /// level of whichever character is main player, and only after that replaces
        /// GameWorldBase.Instance.
        /// </summary>
        public void LoadChapterSave()
        {
            if (GameWorldBase.Instance is StoryModeGameWorld  story && story.TryGetChapterSave(out var data))
            {
                var newWorld = WorldSaveBytesToStoryModeGameWorld(data);
                LoadingScreenService.EnterLoadingSwitchLevel(
                    newWorld.MainPlayer == MemberType.Anling
                        ? newWorld.anling.CurrentLevelId
                        : newWorld.cody.CurrentLevelId);
                GameWorldBase.Instance = newWorld;
            }
        }

        [SerializeField]
        private uint initTime = 28800;
        /// <summary>
        /// Event arguments carry the next level id in slot 0. A missing id, or a value that is not
        /// a string, ends the handler. Each id is added to reachedMapId only once, so the analytics
        /// event fires only on the first visit.
        /// </summary>
        private void OnPreChangeScene(object[] args)
        {
            if(GameStateService.CurrentGameMode == GameModeType.StoryMode && autoExport)
            {
                string nextLevelId = args[0] as string;
                if (nextLevelId == null)
                    return;
                if (!GameWorldBase.Instance.MapData.reachedMapId.Contains(nextLevelId))
                {
                    GameWorldBase.Instance.MapData.reachedMapId.Add(nextLevelId);
                    // The event name is "MapUnlock:" followed by the level id, and the current day
                    // is sent as the value.
                    GameAnalyticsService.SendDesignEvent($"{"MapUnlock"}:{nextLevelId}", TimeService.GetCurrentDay());
                }
            }
        }
        
        private void OnWakeUp(object[] args)
        {
        }

        /// <summary>
        /// Installs an already-deserialized story world as the current world without reading a
        /// file. It applies the same null-buff purge, upgrade-flag reset and cody hand-off as
        /// LoadWorld, but it does not reassign commonInventory.World.
        /// </summary>
        public void LoadChapterSelectSaveWorld(StoryModeGameWorld gameWorld, string saveId)
        {
            if (gameWorld == null)
            {
                Debug.LogError("章节选择GameWorld为空");
                return;
            }

            gameWorld.saveId = saveId;
            List<ICharacterBuff> anlingBuffs = gameWorld.anling.Buffs;
            // The buff list is walked from the end so that RemoveAt never shifts an index that has
            // not been visited yet. For [A, null, null], index 2 is removed, then index 1 is
            // removed, then A is kept.
            int i = anlingBuffs.Count - 1;
            while (i >= 0)
            {
                if (anlingBuffs[i] is null)
                {
                    anlingBuffs.RemoveAt(i);
                }

                i--;
            }

            List<ICharacterBuff> codyBuffs = gameWorld.cody.Buffs;
            int j = codyBuffs.Count - 1;
            while (j >= 0)
            {
                if (codyBuffs[j] is null)
                {
                    codyBuffs.RemoveAt(j);
                }

                j--;
            }

            // The world is installed before the isUpgrading reset, so the reset applies to the
            // world just installed.
            GameWorldBase.Instance = gameWorld;
            if (GameWorldBase.Instance.commonInventory != null)
            {
                GameWorldBase.Instance.commonInventory.isUpgrading = false;
            }

            // The cody service receives the new world's cody object, so cody-related queries
            // follow the newly loaded world.
            codyService.SetCody(GameWorldBase.Instance.cody);
        }

        /// <summary>
        /// Reads one save file and installs it. The path depends on the mode, the bytes go through
        /// the mode-specific deserializer, and the result gets the requested saveId before
        /// LoadWorld runs. Any other mode leaves the path empty, logs an error and loads nothing.
        /// </summary>
        private void LoadSavedWorld(GameModeType gameMode, string saveId)
        {
            var path = string.Empty;
            GameWorldBase gameWorld = null;
            switch (gameMode)
            {
                case GameModeType.StoryMode:
                    path = GetStoryModeWorldFileFullPath(saveId);
                    break;
                case GameModeType.EndlessMode:
                    path = GetEndlessModeWorldFileFullPath(saveId);
                    break;
            }

            // Story paths are never empty because the saveId and extension are always appended. An
            // empty path means the mode matched neither case.
            if (path == string.Empty)
            {
                Debug.LogError("存档路径不能为空");
                return;
            }

            switch (gameMode)
            {
                case GameModeType.StoryMode:
                    gameWorld = WorldSaveBytesToStoryModeGameWorld(PlatformFiles.ReadBytesFromFile(path));
                    break;
                case GameModeType.EndlessMode:
                    gameWorld = WorldSaveBytesToEndlessModeGameWorld(PlatformFiles.ReadBytesFromFile(path));
                    break;
            }

            // A failed deserialization returns null and leads to this throw. LoadWorld is never
            // reached, so the previous GameWorldBase.Instance stays in place.
            if (gameWorld == null)
            {
                throw new Exception("gameWorld is null");
            }

            // The saveId requested by the caller overrides whatever id is stored in the file, so a
            // later SaveCurrentWorld writes back to the same file.
            gameWorld.saveId = saveId;
            LoadWorld(gameWorld);
        }

        /// <summary>
        /// Final step of every file load. It re-links the inventory to its world, drops null buffs,
        /// installs the world as current, clears the inventory's upgrade flag and hands cody to the
        /// cody service. A world without commonInventory would fail on the first line, but worlds
        /// from the deserializers here always get an inventory in UpgradeWorldCommon.
        /// </summary>
        private void LoadWorld(GameWorldBase gameWorld)
        {
            if (gameWorld == null)
            {
                throw new Exception("gameWorld is null");
            }

            gameWorld.commonInventory.World = gameWorld;

            List<ICharacterBuff> anlingBuffs = gameWorld.anling.Buffs;
            int i = anlingBuffs.Count - 1;
            while (i >= 0)
            {
                if (anlingBuffs[i] is null)
                {
                    anlingBuffs.RemoveAt(i);
                }

                i--;
            }

            List<ICharacterBuff> codyBuffs = gameWorld.cody.Buffs;
            int j = codyBuffs.Count - 1;
            while (j >= 0)
            {
                if (codyBuffs[j] is null)
                {
                    codyBuffs.RemoveAt(j);
                }

                j--;
            }

            GameWorldBase.Instance = gameWorld;
            if (GameWorldBase.Instance.commonInventory != null)
            {
                GameWorldBase.Instance.commonInventory.isUpgrading = false;
            }

            codyService.SetCody(GameWorldBase.Instance.cody);
        }

        /// <summary>
        /// Order matters here. FixSavedWorldError first replaces null collections that the later
        /// steps iterate or index. GenerateLocations and GenerateLevels add template entries that
        /// are missing. UpgradeWorldCommon reads the stored serializedVersion, so the version must
        /// be stamped last. Any exception, including a null result from the deserializer, is logged
        /// and turns into a null return.
        /// </summary>
        private StoryModeGameWorld WorldSaveBytesToStoryModeGameWorld(byte[] data)
        {
            try
            {
                StoryModeGameWorld? storyModeGameWorld = SerializationUtility.DeserializeValue<StoryModeGameWorld>(data ,DataFormat.Binary);
                FixSavedWorldError(storyModeGameWorld);
                GenerateLocations(storyModeGameWorld);
                GenerateLevels(storyModeGameWorld);
                UpgradeWorldCommon(storyModeGameWorld);
                GeneratePasswords(storyModeGameWorld);
                // If the version were stamped before UpgradeWorldCommon, the version-gated upgrade
                // branches would see the new version and be skipped.
                storyModeGameWorld.serializedVersion = CurrentSerializedVersion;
                return storyModeGameWorld;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        /// <summary>
        /// Same pipeline as the story deserializer, with an explicit null check that returns null
        /// before any repair step runs.
        /// </summary>
        private EndlessModeGameWorld WorldSaveBytesToEndlessModeGameWorld(byte[] data)
        {
            try
            {
                var endlessModeGameWorld = SerializationUtility.DeserializeValue<EndlessModeGameWorld>(data, DataFormat.Binary);
                if (endlessModeGameWorld == null)
                {
                    return null;
                }
                FixSavedWorldError(endlessModeGameWorld);
                GenerateLocations(endlessModeGameWorld);
                GenerateLevels(endlessModeGameWorld);
                UpgradeWorldCommon(endlessModeGameWorld);
                GeneratePasswords(endlessModeGameWorld);
                endlessModeGameWorld.serializedVersion = CurrentSerializedVersion;
                return endlessModeGameWorld;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        /// <summary>
        /// Repair pass run on every loaded world, before locations, levels and upgrades are
        /// applied. It replaces null collections with empty ones, forces some fixed values,
        /// corrects character level ids, restores locks blocked by missing keys, deduplicates buffs
        /// and diary notes, and drops invalid storage slots and NPC entries.
        /// </summary>
        private static void FixSavedWorldError(GameWorldBase gameWorld)
        {
            // Collections that may be absent in a save become empty instances, so the later loops
            // and lookups can run on them without null checks.
            var triggerRewardFoodList = gameWorld.CatSave.triggerRewardFoodList;
            if(triggerRewardFoodList is null)
            {
                gameWorld.CatSave.triggerRewardFoodList = new HashSet<string>();
            }
            if(gameWorld.zombieHerds is null)
            {
                gameWorld.zombieHerds = new List<ZombieHerd>();
            }
            if(gameWorld.storyZombieHerds is null)
            {
                gameWorld.storyZombieHerds = new List<ZombieHerd>();
            }
            if(gameWorld.locations is null)
            {
                gameWorld.locations = new Dictionary<string, WorldLocation>();
            }
            if(gameWorld.cody.skillDatabase is null)
            {
                gameWorld.cody.skillDatabase = new SkillRuntimeDatabase();
            }
            if(gameWorld.anling.trickRunTimeDatabase is null)
            {
                gameWorld.anling.trickRunTimeDatabase = new Undying.TrickRunTimeDatabase();
            }

            if (gameWorld.map is null)
            {
                gameWorld.map = new Dictionary<string, Vector2Int>();
            }
            if (gameWorld.dungeons is null)
            {
                gameWorld.dungeons = new List<MapDungeon>();
            }

            if (gameWorld.hasUnlockedLocations is null)
            {
                gameWorld.hasUnlockedLocations = new List<string>();
            }

            if (gameWorld._keyDatasOnShow is null)
            {
                gameWorld._keyDatasOnShow = new List<KeyInfomationData>();
            }
            if (gameWorld._keyDatasHaveShown is null)
            {
                gameWorld._keyDatasHaveShown = new List<KeyInfomationData>();
            }
            // The blackboard sets up its own internal storage before any Get or Set calls in this
            // method.
            gameWorld.Blackboard.EnSureInit();

            // Trick equip counts are overwritten on every load, to 3 active and 1 passive,
            // regardless of the saved values.
            gameWorld.anling.ActiveTrickEquipCounter = 3;
            gameWorld.anling.PassiveTrickEquipCounter = 1;
            // A save without a level for anling is placed in "AnLing_House_L1".
            if (string.IsNullOrEmpty(gameWorld.anling.CurrentLevelId))
            {
                gameWorld.anling.CurrentLevelId = "AnLing_House_L1";
            }
            // A sick cody saved in "AnLing_House_L1" is moved to "AnLing_House_L2".
            if (gameWorld.cody.CurrentLevelId == "AnLing_House_L1" && gameWorld.cody.Sickness)
            {
                gameWorld.cody.CurrentLevelId = "AnLing_House_L2";
            }

            // Each entry pairs a set of key item ids with the Guids of lock actors in "Beach_01"
            // and with a task of "QuestID_BeachQuest". FixKeyMissing checks each pair
            // independently.
            ValueTuple<string[], Guid[], string>[] valueTuples = new ValueTuple<string[], Guid[], string>[]
            {
                new ValueTuple<string[], Guid[], string>(new string[]
                    { "Item_Event_HotelKey_T01" },
                    new Guid[]
                    {
                        new Guid("ecbecbf3-2bc8-43d0-a102-53ba3b6b1ce2")
                    },
                    "TaskID_SceneBehavior_GetKeyOf1&2"),
                new ValueTuple<string[], Guid[], string>(new string[]
                    { "Item_Event_HotelKey_T02" },
                    new Guid[]
                    {
                        new Guid("1e2dad4b-5e9f-4af9-ab07-d7b179577ad2")
                    },
                    "TaskID_SceneBehavior_GetKeyOf1&2"),
                new ValueTuple<string[], Guid[], string>(new string[]
                    { "Item_Event_HotelKey_T03" },
                    new Guid[]
                    {
                        new Guid("893cd66d-56d2-4120-873a-d4b9a758e0a1")
                    },
                    "TaskID_SceneBehavior_GetKeyOf3&4"),
                new ValueTuple<string[], Guid[], string>(new string[]
                    { "Item_Event_HotelKey_T04" },
                    new Guid[]
                    {
                        new Guid("e2d51144-f9d6-40d9-bfb4-f466847c2871")
                    },
                    "TaskID_SceneBehavior_GetKeyOf3&4")
            };
            for (int i = 0; i < valueTuples.Length; i++)
            {
                ValueTuple<string[], Guid[], string> tuple = valueTuples[i];
                string[] keyList = tuple.Item1;
                Guid[] lockGuidList = tuple.Item2;
                string taskId = tuple.Item3;
                FixKeyMissing(gameWorld, taskId, keyList, lockGuidList);
            }

            // "CodyLeaveFlag" is cleared whenever cody is in "AnLing_House_L1".
            if (gameWorld.cody.CurrentLevelId == "AnLing_House_L1" && gameWorld.Blackboard.GetBool("CodyLeaveFlag"))
            {
                gameWorld.Blackboard.SetBool("CodyLeaveFlag", false);
            }
            // Null buffs are dropped first, so that the type filters that follow never see a null.
            gameWorld.anling.Buffs.RemoveAll(x => x == null);
            gameWorld.cody.Buffs.RemoveAll(x => x == null);
            // Keeps only the first PoisoningBuff on each character. The extra buffs are copied
            // into an array before removal, because removing from a List while enumerating it
            // throws. For example, [P1, X, P2, P3] becomes [P1, X].
            foreach (var poisoningBuff in gameWorld.anling.Buffs.Where(x => x is PoisoningBuff).Skip(1).ToArray())
            {
                gameWorld.anling.Buffs.Remove(poisoningBuff);
            }
            foreach (var poisoningBuff in gameWorld.cody.Buffs.Where(x => x is PoisoningBuff).Skip(1).ToArray())
            {
                gameWorld.cody.Buffs.Remove(poisoningBuff);
            }
            // An item-sourced buff on anling is removed when no entry in anling.Effects has a Guid
            // equal to its BuffSourceUniqueId. This check applies to anling only.
            foreach (var buff in gameWorld.anling.Buffs.Cast<CharacterBuffBase>().Where(x => x.BuffSourceType == BuffSourceType.Item && gameWorld.anling.Effects.All(e=>e.Guid != x.BuffSourceUniqueId)).ToArray())
            {
                gameWorld.anling.Buffs.Remove(buff);
            }

            // Diary notes are deduplicated by _noteId, keeping the first note seen for each id.
            // For example, [a1, b, a2] becomes a1 and b.
            var list = gameWorld.noteBooks._diaryNotes;
            Dictionary<string, RTD_DiaryNote> dictionary = new Dictionary<string, RTD_DiaryNote>();
            foreach (RTD_DiaryNote rtd_DiaryNote in list)
            {
                if (!dictionary.ContainsKey(rtd_DiaryNote._noteId))
                {
                    dictionary.Add(rtd_DiaryNote._noteId, rtd_DiaryNote);
                }
            }

            gameWorld.noteBooks._diaryNotes.Clear();
            foreach (RTD_DiaryNote diaryNote in dictionary.Values)
            {
                gameWorld.noteBooks._diaryNotes.Add(diaryNote);
            }

            // A storage box slot that holds something but has an empty itemId is emptied by
            // setting it to ItemInfo.Null.
            foreach (var level in gameWorld.levels.Values)
            {
                foreach (var actor2 in level.Actors.Values)
                {
                    if (actor2 is HomeStorageBox storageBox)
                    {
                        foreach (HomeStorageBoxSlot slot2 in storageBox.slots)
                        {
                            if (!slot2.IsEmpty() && string.IsNullOrEmpty(slot2.Item.itemId))
                            {
                                slot2.SetItem(ItemInfo.Null);
                            }
                        }
                    }
                }
            }

            // NPC entries with an empty NpcId are removed from the table.
            gameWorld.npcTable.npsList.RemoveAll(x => string.IsNullOrEmpty(x.NpcId));
            // When cody is the main player, the sick, left and stay-home flags are cleared so that
            // cody is playable.
            if (gameWorld.MainPlayer == MemberType.Cody)
            {
                gameWorld.cody.Sickness = false;
                gameWorld.cody.hasLeave = false;
                gameWorld.cody.stayHome = false;
            }
        }

        /// <summary>
        /// Every precondition returns quietly when it fails. Locks change only when the given task
        /// of "QuestID_BeachQuest" is complete, the three levels exist, and none of the key items
        /// appears anywhere the check looks. In that case every listed lock that is still locked in
        /// "Beach_01" is marked unlocked.
        /// </summary>
        private static void FixKeyMissing(GameWorldBase gameWorld,string taskId, string[] keyList, Guid[] lockGuidList)
        {
            if (gameWorld == null)
            {
                return;
            }

            if (String.IsNullOrEmpty(taskId))
            {
                return;
            }
            
            if (keyList == null || keyList.Length == 0)
            {
                return;
            }

            if (lockGuidList == null || lockGuidList.Length == 0)
            {
                return;
            }

            if (gameWorld.storyline == null)
            {
                return;
            }

            if (gameWorld.storyline.quests.TryGetValue("QuestID_BeachQuest", out var questSaveData))
            {
                if (questSaveData == null || questSaveData.tasks == null)
                {
                    return;
                }

                if (questSaveData.tasks.TryGetValue(taskId, out var taskSaveData))
                {
                    if (taskSaveData == null)
                    {
                        return;
                    }

                    if (taskSaveData.state == (int)QuestState.Complete)
                    {
                        if (gameWorld.levels.TryGetValue("AnLing_House_L1", out var level) &&
                            gameWorld.levels.TryGetValue("Beach_Motel_Room_03", out var level2) &&
                            gameWorld.levels.TryGetValue("Beach_01", out var level3))
                        {
                            bool hasKey = false;

                            //查找每层容器中是否有钥匙
                            if (level == null || level.Actors == null || level2 == null || level2.Actors == null)
                            {
                                return;
                            }

                            // Searches the storage boxes of both houses' levels for any of the key
                            // items. A match sets hasKey.
                            foreach (var actor in level.Actors.Values.Union(level2.Actors.Values))
                            {
                                if (actor == null)
                                {
                                    continue;
                                }

                                if (actor is HomeStorageBox box)
                                {
                                    foreach (var slot in box.slots)
                                    {
                                        if(!slot.IsEmpty())
                                        {
                                            var itemId = slot.GetItem().itemId;
                                            if (keyList.Contains(itemId))
                                            {
                                                hasKey = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            if (gameWorld.commonInventory == null)
                            {
                                return;
                            }

                            //查找背包、储藏物品中是否有钥匙
                            foreach (var slot in gameWorld.commonInventory.GetAllSlots().Cast<IItemSlot>().Union(
                                         gameWorld.anling.storedSlots.Union(gameWorld.cody.storedSlots)))
                            {
                                if (!slot.IsEmpty())
                                {
                                    var itemId = slot.GetItem().itemId;
                                    if (keyList.Contains(itemId))
                                    {
                                        hasKey = true;
                                        break;
                                    }
                                }
                            }

                            // For example, the task for key "Item_Event_HotelKey_T01" is complete
                            // but that key is in no box, inventory or stored slot. The lock whose
                            // Guid is paired with it in "Beach_01" is then set to unlocked, so the
                            // path it blocks stays passable.
                            if (!hasKey)
                            {
                                foreach (var guid in lockGuidList)
                                {
                                    if (level3.Actors.TryGetValue(guid, out var actor))
                                    {
                                        if (actor is LockActor lockActor)
                                        {
                                            if (!lockActor.unlocked)
                                            {
                                                lockActor.unlocked = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the stored version first, because the gated steps below depend on the value as it
        /// was saved. It then guarantees an inventory, an achievement library and a statistics
        /// library before running the gated steps and the steps that run on every load.
        /// </summary>
        private void UpgradeWorldCommon(GameWorldBase gameWorld)
        {
            GameWorldBase gameWorldBase = gameWorld;
            int serializedVersion = gameWorldBase.serializedVersion;
            if (gameWorldBase.commonInventory == null)
            {
                gameWorldBase.commonInventory = CreateInitInventory();
            }

            if (gameWorldBase.achievementRecordLibrary == null)
            {
                gameWorldBase.achievementRecordLibrary = new AchievementRecordLibrary();
            }

            if (gameWorldBase.statisticsLibrary == null)
            {
                gameWorldBase.statisticsLibrary = new StatisticsLibrary();
            }

            // Saves with versions 1 to 5 replace the beach location's main scene and sub-scene
            // levels with fresh template clones and new random resources. Version 0 skips this
            // step.
            if (serializedVersion != 0 && serializedVersion < 6)
            {
                var locationDefine =
                    locationDatabase.Locations.FirstOrDefault(x =>
                        x.locationId == "Location_Beach");
                if (locationDefine != null)
                {
                    var allSceneIds = new List<string>
                    {
                        locationDefine.sceneId
                    };
                    allSceneIds.AddRange(locationDefine.subScenes);
                    foreach (var leveLId in allSceneIds)
                    {
                        var levelDefine = levelData.levels.FirstOrDefault((Level x) => x.levelId == leveLId);
                        if (levelDefine != null)
                        {
                            var level = levelDefine.Clone();
                            GenerateRandomResourceInLevel(level, resourceGeneratorDataAsset);
                            gameWorld.levels[levelDefine.levelId] = level;
                        }
                    }
                }
            }

            // Runs on every load. Each cat cage that has not been converted copies its cage item
            // into trapItem and its hasCat value into closed. The transformed flag stops the
            // conversion from repeating.
            foreach (var level in gameWorld.levels.Values)
			{
				level.ForEach(delegate (IActor x)
				{
					if (x is DynamicDropContainer)
					{
						foreach (var gameActor in (x as DynamicDropContainer).DynamicActors)
						{
							if (gameActor is CatCageActorInfo catCageActorInfo && !catCageActorInfo.transformed)
							{
                                catCageActorInfo.trapItem = catCageActorInfo.catCageItem;
                                catCageActorInfo.closed = catCageActorInfo.hasCat;
                                catCageActorInfo.transformed = true;
                            }
						}
					}
				});
			}
			// Saves older than version 7 convert each learned ability edge into experience of its
			// basic type. For example, two learned craft edges worth 10 and 15 add 25 to craftExp.
			// The learn-state map is then cleared, eight listed skills are set to level 1, and
			// every locked slot is unlocked.
			if (serializedVersion < 7)
			{
				foreach (var keyValuePair in gameWorld.cody.abilityLearnStateDic)
				{
					string abilityId = keyValuePair.Key;
					if (keyValuePair.Value)
					{
						AbilityEdgeData data = abilityEdgeDatabase.GetData(abilityId);
						switch (data.basicType)
						{
							case BasicAbilityType.Craft:
								gameWorld.cody.craftExp += (int)data.exp;
								break;
							case BasicAbilityType.Survival:
								gameWorld.cody.survivalExp += (int)data.exp;
								break;
							case BasicAbilityType.Combat:
								gameWorld.cody.combatExp += (int)data.exp;
								break;
						}
					}
				}
				gameWorld.cody.abilityLearnStateDic.Clear();
				foreach (string skillId in new string[]
				{
					"Survival_Discovery_Open",
					"Survival_Discovery_Unlock",
					"Survival_Discovery_Search",
					"Survival_Discovery_Loot",
					"Survival_Discovery_Herb",
					"Survival_Gather_Gasoline",
					"Survival_Gather_Car",
					"Combat_Tactics_Sneak"
				})
				{
					gameWorld.cody.skillDatabase.SetSkillLevel(skillId, 1);
				}
				// 重置科斯携带物品的锁定状态
				for (int i= 0; i < gameWorld.cody.storedSlots.Length;++i)
				{
					var slot = gameWorld.cody.storedSlots[i];
					if (slot is InventoryItemSlot inventoryItemSlot)
					{
						var inventoryItemSlot1 = inventoryItemSlot;
						if(inventoryItemSlot1.IsLocked)
						{
							inventoryItemSlot1.SetLock(false);
							gameWorld.cody.storedSlots[i] = inventoryItemSlot1;
						}
					}
				}
				// 重置物品栏物品的锁定状态
				var slots = gameWorld.commonInventory.GetAllSlots();
				for(int i = 0; i < slots.Length; ++i)
				{
					var slot = slots[i];
					if(slot.IsLocked)
					{
						var newSlot = slot;
						newSlot.SetLock(false);
						gameWorld.commonInventory.SetSlot(newSlot,i);
					}
				}
			}
			// Saves older than version 8 that are not on the Story difficulty get the preset
			// setting matching their difficultyLevel.
			if (serializedVersion < 8 && gameWorld.difficultyLevel != (int)DifficultyType.Story)
			{
				WorldSetting presetWorldSetting = difficultySystem.GetWorldSetting((DifficultyType)gameWorld.difficultyLevel);
				Debug.Log("33333333333333333333333");
				gameWorld.SetWorldSetting(presetWorldSetting);
			}
			// Runs on every load. A non-Story world whose setting came from a preset gets that
			// preset again, looked up by presetIndex, so changes to the presets reach old saves.
			// Custom settings are left untouched.
			if (gameWorld.WorldSetting.settingType == WorldSettingSourceType.Preset &&
			    gameWorld.difficultyLevel != (int)DifficultyType.Story)
			{
				WorldSetting presetWorldSetting = difficultySystem.GetWorldSetting((DifficultyType)gameWorld.WorldSetting.presetIndex);
				gameWorld.SetWorldSetting(presetWorldSetting);
			}
			// Every save older than the current version, including version 0, gets
			// "QuestID_MainQuest" marked complete. The quest entry is created first when it is
			// missing.
			if (serializedVersion < CurrentSerializedVersion)
			{
				if (!gameWorld.storyline.quests.TryGetValue("QuestID_MainQuest", out var quest))
				{
					quest = new QuestSaveData();
					gameWorld.storyline.quests["QuestID_MainQuest"] = quest;
				}
				quest.state = (int)QuestState.Complete;
			}
		}

        /// <summary>
        /// GenerateLevels calls this for each newly cloned level. Its body makes no changes.
        /// </summary>
        public static void UpgradeLevelCommon(Level level)
        {
            
        }
        
        /// <summary>
        /// Adds only the password ids the world does not already hold, so existing codes keep their
        /// digits across loads. Unity's integer Random.Range excludes the upper bound, so each
        /// random digit falls between 0 and 8.
        /// </summary>
        private void GeneratePasswords(GameWorldBase gameWorld)
        {
            var allPasswords = this.passWorldData.GetPasswords();
            foreach (var passwordData in allPasswords)
            {
                if (!gameWorld.passwordDic.TryGetValue(passwordData.pwdId, out var _))
                {
                    var gameWorldPassword = new RTD_Password
                    {
                        pwdId = passwordData.pwdId,
                    };
                    if (passwordData.generateRandom)
                    {
                        gameWorldPassword.num1 = Random.Range(0, 9);
                        gameWorldPassword.num2 = Random.Range(0, 9);
                        gameWorldPassword.num3 = Random.Range(0, 9);
                    }
                    else
                    {
                        gameWorldPassword.num1 = passwordData.num1;
                        gameWorldPassword.num2 = passwordData.num2;
                        gameWorldPassword.num3 = passwordData.num3;
                    }

                    gameWorldPassword.generateRandom = passwordData.generateRandom;
                    gameWorld.passwordDic[passwordData.pwdId] = gameWorldPassword;
                }
            }
        }

        /// <summary>
        /// Routes through SaveService rather than calling SaveWorld directly, so the call goes
        /// through whatever SaveWorldImpl is wired at the time.
        /// </summary>
        private static void SaveCurrentWorld(string saveId)
        {
            SaveService.SaveWorld(GameWorldBase.Instance, saveId);
        }

        /// <summary>
        /// First backs up the existing file, choosing the mode by world type, with any non-story
        /// world treated as endless. It then stamps saveId and save time, serializes, makes sure
        /// the directory exists, writes the bytes and clears the menu cache for that mode. The time
        /// is stored with DateTime.ToBinary, and ParseSavePackage reads it back with FromBinary.
        /// </summary>
        private void SaveWorld(IWorld world, string saveId)
        {
            var storyMode = world is StoryModeGameWorld;
            BackupWorld(storyMode ? GameModeType.StoryMode : GameModeType.EndlessMode, saveId);
            Debug.Log("World Save Start");
            if (world is not GameWorldBase gameWorld)
            {
                return;
            }

            gameWorld.saveId = saveId;
            gameWorld.SaveTimeLong = DateTime.Now.ToBinary();
            var value = SerializationUtility.SerializeValue(gameWorld, DataFormat.Binary);
            var directoryPath = string.Empty;
            var filePath = string.Empty;
            if (gameWorld is StoryModeGameWorld)
            {
                directoryPath = GetStoryModeWorldFileDirectoryPath();
                filePath = GetStoryModeWorldFileFullPath(saveId);
            }
            else if (gameWorld is EndlessModeGameWorld)
            {
                directoryPath = GetEndlessModeWorldDirectoryPath();
                filePath = GetEndlessModeWorldFileFullPath(saveId);
            }

            if (string.IsNullOrEmpty(filePath))
            {
                Debug.LogError("存档路径为空");
                return;
            }
            if (!PlatformFiles.CheckDirectoryExist(directoryPath))
            {
                PlatformFiles.CreateDirectory(directoryPath);
            }

            // Runs after serialization, so it only changes the world in memory. The bytes already
            // written keep whatever flag value they had, and every load clears the flag again.
            if (GameWorldBase.Instance != null && GameWorldBase.Instance.commonInventory != null)
            {
                GameWorldBase.Instance.commonInventory.isUpgrading = false;
            }
            PlatformFiles.WriteBytesToFile(filePath, value);
            Debug.Log("World Save Finish");

            // Clears the cached save list for this world's mode so the menu picks up the new file.
            UISavePackageCache.Clear(gameWorld is EndlessModeGameWorld);
        }

        /// <summary>
        /// 备份
        /// </summary>
        /// <param name="modeType"></param>
        /// <param name="saveId"></param>
        private void BackupWorld(GameModeType modeType, string saveId)
        {
            var path = string.Empty;
            if (modeType == GameModeType.StoryMode)
            {
                path = GetStoryModeWorldFileFullPath(saveId);
            }
            else if (modeType is GameModeType.EndlessMode)
            {
                path = GetEndlessModeWorldFileFullPath(saveId);
            }

            if (PlatformFiles.FileExist(path))
            {
                byte[] bytes = PlatformFiles.ReadBytesFromFile(path);
                try
                {
                    SerializationUtility.DeserializeValue<GameWorldBase>(bytes, DataFormat.Binary);
                }
                catch
                {
                    LogService.Log($"存档{path}损坏,将其删除", LogLabelType.Save);
                    PlatformFiles.DeleteFile(path);
                    return;
                }
                string backupPath = path + ".backup";
                PlatformFiles.WriteBytesToFile(backupPath, bytes);
                LogService.Log("Backup " + path + " to " + backupPath, LogLabelType.Save);
            }
        }

        /// <summary>
        /// Copies the ".backup" file over the main save path, but only when the backup deserializes
        /// to a non-null world. A corrupt or empty backup is deleted. Returns true only when the
        /// copy was made.
        /// </summary>
        private bool RecoverWorldSave(GameModeType modeType, string saveId)
        {
            var path = string.Empty;
            if (modeType == GameModeType.StoryMode)
            {
                path = GetStoryModeWorldFileFullPath(saveId);
            }
            else if (modeType is GameModeType.EndlessMode)
            {
                path = GetEndlessModeWorldFileFullPath(saveId);
            }

            var backupPath = path + ".backup";
            if (PlatformFiles.FileExist(backupPath))
            {
                byte[] bytes = PlatformFiles.ReadBytesFromFile(backupPath);
                try
                {
                    if (SerializationUtility.DeserializeValue<GameWorldBase>(bytes, DataFormat.Binary) is null)
                    {
                        Debug.LogError("备份存档损坏,无法恢复,删除备份存档");
                        PlatformFiles.DeleteFile(backupPath);
                        return false;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Debug.LogError("备份存档损坏,无法恢复,删除备份存档");
                    PlatformFiles.DeleteFile(backupPath);
                    return false;
                }

                PlatformFiles.WriteBytesToFile(path, bytes);
                return true;
            }

            Debug.LogError("备份文件不存在,无法恢复");
            return false;
        }

        /// <summary>
        /// Only drops the in-memory world. Files on disk are left as they are.
        /// </summary>
        public static void ClearMemorySave()
        {
            GameWorldBase.Instance = null;
        }

        /// <summary>
        /// Deletes only the story-mode "auto" file. Its ".backup" and all slot saves remain.
        /// </summary>
        public static void ClearAutoSave()
        {
            var filePath = GetStoryModeWorldFileFullPath("auto");
            if (PlatformFiles.FileExist(filePath))
            {
                PlatformFiles.DeleteFile(filePath);
            }
        }

        /// <summary>
        /// Scans the root for story saves whose names contain "auto" or "Slot" and reads each file
        /// whole into a package. Endless saves are not included here.
        /// </summary>
        public static SavePackage[] GetAllSavePackages()
        {
            var allFilePaths = PlatformFiles.GetAllFiles(string.Empty);
            var lst = new List<SavePackage>();
            var storyModeSavePackages = allFilePaths
                .Where((x) => x.EndsWith(StoryModeExtension))
                .Where(f => f.Contains("auto") || f.Contains("Slot"));
            foreach (var storyModeSavePackage in storyModeSavePackages)
            {
                var packageName = Path.GetFileNameWithoutExtension(storyModeSavePackage);
                var pkg = new SavePackage
                {
                    SaveId = packageName,
                    WorldSaveContent = PlatformFiles.ReadBytesFromFile(storyModeSavePackage)
                };
                lst.Add(pkg);
            }

            return lst.ToArray();
        }

        /// <summary>
        /// Lists story slot saves only, so the "auto" file is excluded. Because the story directory
        /// is the root, adding the path prefix leaves the file name unchanged.
        /// </summary>
        private static SavePackage[] GetAllStoryModeSavePackages()
        {
            var path = GetStoryModeWorldFileDirectoryPath();
            if (!PlatformFiles.CheckDirectoryExist(path))
            {
                return Array.Empty<SavePackage>();
            }

            var allFilePaths = PlatformFiles.GetAllFiles(path);
            var lst = new List<SavePackage>();
            var storyModeSavePackages = allFilePaths
                .Where((x) => x.EndsWith(StoryModeExtension))
                .Where(f => f.Contains("Slot"));
            foreach (var storyModeSavePackage in storyModeSavePackages)
            {
                var packageName = Path.GetFileNameWithoutExtension(storyModeSavePackage);
                var pkg = new SavePackage
                {
                    SaveId = packageName,
                    WorldSaveContent = PlatformFiles.ReadBytesFromFile(path + storyModeSavePackage)
                };
                lst.Add(pkg);
            }

            return lst.ToArray();
        }

        /// <summary>
        /// Same as the story listing, but it filters on the endless extension and reads relative to
        /// "EndlessMode/".
        /// </summary>
        private static SavePackage[] GetAllEndlessModeSavePackages()
        {
            var path = GetEndlessModeWorldDirectoryPath();
            if (!PlatformFiles.CheckDirectoryExist(path))
            {
                return Array.Empty<SavePackage>();
            }

            var allFilePaths = PlatformFiles.GetAllFiles(path);
            var lst = new List<SavePackage>();
            var storyModeSavePackages = allFilePaths
                .Where((x) => x.EndsWith(EndlessModeExtension))
                .Where(f => f.Contains("Slot"));
            foreach (var storyModeSavePackage in storyModeSavePackages)
            {
                var packageName = Path.GetFileNameWithoutExtension(storyModeSavePackage);
                var pkg = new SavePackage
                {
                    SaveId = packageName,
                    WorldSaveContent = PlatformFiles.ReadBytesFromFile(path + storyModeSavePackage)
                };
                lst.Add(pkg);
            }

            return lst.ToArray();
        }


        /// <summary>
        /// Deserializes and repairs one save without installing it. Returns null when the file is
        /// missing or cannot be deserialized. Any mode other than story or endless produces an
        /// empty path.
        /// </summary>
        public GameWorldBase ParseSave(GameModeType gameMode, string saveId)
        {
            var path = string.Empty;
            switch (gameMode)
            {
                case GameModeType.StoryMode:
                    path = GetStoryModeWorldFileFullPath(saveId);
                    break;
                case GameModeType.EndlessMode:
                    path = GetEndlessModeWorldFileFullPath(saveId);
                    break;
            }

            if (!PlatformFiles.FileExist(path))
            {
                return null;
            }

            var bytes = PlatformFiles.ReadBytesFromFile(path);
            GameWorldBase world = null;
            switch (gameMode)
            {
                case GameModeType.StoryMode:
                    world = WorldSaveBytesToStoryModeGameWorld(bytes);
                    break;
                case GameModeType.EndlessMode:
                    world = WorldSaveBytesToEndlessModeGameWorld(bytes);
                    break;
            }

            return world;
        }
        
        /// <summary>
        /// Binds every actor behaviour under the current level scene's "Content" node, including
        /// inactive objects, to the actor data in the level. A failure on one behaviour is logged
        /// and the loop continues. If the scene or the node is missing, the method returns without
        /// setting _actorBound.
        /// </summary>
        private void CollectActorBehaviourAndBind(ILevel level)
        {
            var levelScene = LevelService.GetLevelScene();
            if (!levelScene.HasValue)
            {
                Debug.LogError("not found levelScene !");
                return;
            }
            
            var content = LevelService.FindSceneRootNode(levelScene.Value, "Content");
            if (content == null)
            {
                Debug.LogError($"无法找到Content节点,无法加载Actor存档");
                return;
            }

            var actorBehaviours = content.GetComponentsInChildren<IActorBehaviour>(true);
            foreach (var actorBehaviour in actorBehaviours)
            {
                if (actorBehaviour == null)
                {
                    continue;
                }

                try
                {
                    LogService.Log("Bind Actor " + (actorBehaviour as MonoBehaviour).gameObject.name + "...",
                        LogLabelType.Save);
                    // The serialized id bytes must form a 16-byte Guid. An empty Guid marks a
                    // behaviour that is bound to a fresh actor and not stored in the level.
                    byte[] serializedId = actorBehaviour.GetSerializedId();
                    if (Guid.Empty == new Guid(serializedId))
                    {
                        actorBehaviour.TryBind(actorBehaviour.GetNewActor());
                    }
                    else
                    {
                        // When the level has no actor for this id, a new actor is added, but only
                        // if its own id matches the behaviour's id. On a mismatch the error is
                        // logged and this behaviour is skipped.
                        if (!level.HasActor(new Guid(serializedId)))
                        {
                            IActor newActor = actorBehaviour.GetNewActor();
                            if (new Guid(serializedId) != new Guid(newActor.GetSerializedId()))
                            {
                                Debug.LogError(
                                    $"Actor serializeId与Behaivour serializedId不匹配,actorId:{newActor.GetActorId()}");
                                continue;
                            }

                            level.AddActor(newActor);
                        }

                        IActor actorById = level.GetActor(new Guid(serializedId));
                        // If the stored actor refuses to bind, it is replaced in the level with a
                        // fresh actor of the same id, and that actor is bound instead.
                        if (!actorBehaviour.TryBind(actorById))
                        {
                            IActor newActor2 = actorBehaviour.GetNewActor();
                            level.Actors[new Guid(serializedId)] = newActor2;
                            actorBehaviour.TryBind(newActor2);
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            
            _actorBound = true;
        }


        /// <summary>
        /// For example, saveId "Slot1" maps to "Slot1.storyworld" at the root and to
        /// "EndlessMode/Slot1.endlessworld" for endless mode.
        /// </summary>
        private static string GetStoryModeWorldFileDirectoryPath() => string.Empty;

        private static string GetStoryModeWorldFileFullPath(string saveId) => GetStoryModeWorldFileDirectoryPath() + saveId + StoryModeExtension;

        private static string GetEndlessModeWorldDirectoryPath() => "EndlessMode/";

        private static string GetEndlessModeWorldFileFullPath(string saveId) => 
            GetEndlessModeWorldDirectoryPath() + saveId + EndlessModeExtension;

        #region GameWorld.Blackboards' Method Impl

        private static bool GetBool(string id)
        {
            if (GameWorldBase.Instance == null)
            {
                return false;
            }
            return GameWorldBase.Instance.Blackboard.GetBool(id);
        }

        private static void SetBool(string id, bool value)
        {
            if (GameWorldBase.Instance == null)
            {
                return;
            }
            GameWorldBase.Instance.Blackboard.SetBool(id, value);
        }

        private static bool HasBool(string id)
        {
            if (GameWorldBase.Instance == null)
            {
                return false;
            }
            return GameWorldBase.Instance.Blackboard.HasBool(id);
        }

        private static string GetString(string id)
        {
            return GameWorldBase.Instance.Blackboard.GetString(id);
        }

        private static void SetString(string id, string value)
        {
            if (GameWorldBase.Instance == null)
            {
                return;
            }
            GameWorldBase.Instance.Blackboard.SetString(id, value);
        }

        private static bool HasString(string id)
        {
            if (GameWorldBase.Instance == null)
            {
                return false;
            }
            return GameWorldBase.Instance.Blackboard.HasString(id);
        }

        private static int GetInt(string id)
        {
            return GameWorldBase.Instance.Blackboard.GetInt(id);
        }

        private static void SetInt(string id, int value)
        {
            GameWorldBase.Instance.Blackboard.SetInt(id, value);
        }

        private static bool HasInt(string id)
        {
            return GameWorldBase.Instance.Blackboard.HasInt(id);
        }

        private static Vector3 GetVector3(string id)
        {
            return GameWorldBase.Instance.Blackboard.GetVector3(id);
        }

        private static void SetVector3(string id, Vector3 value)
        {
            GameWorldBase.Instance.Blackboard.SetVector3(id,value);
        }

        private static bool HasVector3(string id)
        {
            return GameWorldBase.Instance.Blackboard.HasVector3(id);
        }
        
        #endregion

        #region PublicSave.Blackboards' Method Impl

        /// <summary>
        /// The public blackboard is created on first access. PublicSave.Instance must already
        /// exist, which EnsurePublicSaveLoaded guarantees.
        /// </summary>
        private static bool GetPublicBool(string name)
        {
            if (PublicSave.Instance.blackboard == null)
            {
                PublicSave.Instance.blackboard = new SimpleBlackboard.Blackboard();
            }

            return PublicSave.Instance.blackboard.GetBool(name);
        }

        /// <summary>
        /// Every set persists at once through PublicSaveService.Save, which backs up the public
        /// file and rewrites it.
        /// </summary>
        private static void SetPublicBool(string name, bool value)
        {
            if (PublicSave.Instance.blackboard == null)
            {
                PublicSave.Instance.blackboard = new SimpleBlackboard.Blackboard();
            }

            PublicSave.Instance.blackboard.SetBool(name, value);
            PublicSaveService.Save();
        }

        /// <summary>
        /// Unlike the getter, this does not create a blackboard. It reports false when none exists.
        /// </summary>
        private static bool HasPublicBool(string name)
        {
            if (PublicSave.Instance.blackboard == null)
            {
                return false;
            }
            return PublicSave.Instance.blackboard.HasBool(name);
        }
        #endregion
        
        /// <summary>
        /// Builds a menu summary from one save package. The slot number is the last character of
        /// the id, so "Slot3" gives 3 and multi-digit ids keep only their final digit. "auto" means
        /// slot 0 marked as an autosave. A final character that is not a digit makes this return
        /// SaveItem.Empty.
        /// </summary>
        private SaveItem ParseSavePackage(GameModeType gameMode, SavePackage package)
        {
            int slot = 0;
            bool isAutoSave = false;
            string saveId = package.SaveId;
            if (saveId != "auto")
            {
                try
                {
                    char s = saveId[saveId.Length - 1];
                    slot = int.Parse(s.ToString());
                }
                catch
                {
                    Debug.LogError("不能解析的saveId:" + saveId);
                    return SaveItem.Empty;
                }
            }
            else
            {
                isAutoSave = true;
            }

            GameWorldBase gameWorldBase = null;
            switch (gameMode)
            {
                case GameModeType.StoryMode:
                    gameWorldBase = WorldSaveBytesToStoryModeGameWorld(package.WorldSaveContent);
                    break;
                case GameModeType.EndlessMode:
                    gameWorldBase = WorldSaveBytesToEndlessModeGameWorld(package.WorldSaveContent);
                    break;
            }

            // When the bytes cannot be deserialized, the menu still gets an entry for the slot,
            // marked broken.
            if (gameWorldBase == null)
            {
                return new SaveItem
                {
                    id = slot,
                    isAutoSave = isAutoSave,
                    isEndlessModeSave = gameMode == GameModeType.EndlessMode,
                    isBroken = true
                };
            }

            GameWorldBase gameWorld = gameWorldBase;
            // Day counting starts at 1 and hour and minute come from the time within the day. If
            // TimeService.SecondsPerDay is 86400, a timeTick of 90000 gives day 2, hour 1, minute
            // 0.
            uint day = gameWorldBase.timeTick / TimeService.SecondsPerDay + 1U;
            int hour = (int)((gameWorldBase.timeTick % TimeService.SecondsPerDay) / 3600f);
            int minute = (int)((gameWorldBase.timeTick % TimeService.SecondsPerDay % 3600f) / 60f);
            // Item count is the sum of the common inventory's stack counts plus the contents of
            // every storage box in "AnLing_House_L1" and "Beach_Motel_Room_03". Errors are caught
            // only for the first of these levels.
            int itemCount = 0;
            itemCount += gameWorldBase.commonInventory.GetAllItem().Sum((ItemInfo x) => x.count);
            if (gameWorldBase.levels.TryGetValue("AnLing_House_L1", out var level))
            {
                foreach (var actor in level.Actors.Values)
                {
                    if (actor is HomeStorageBox homeStorageBox)
                    {
                        try
                        {
                            itemCount += homeStorageBox.slots.Where((HomeStorageBoxSlot x) => x != null).Sum((HomeStorageBoxSlot boxSlot) => boxSlot.GetCount());
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                }
            }

            if (gameWorldBase.levels.TryGetValue("Beach_Motel_Room_03", out var level2))
            {
                foreach (var actor2 in level2.Actors.Values)
                {
                    if (actor2 is HomeStorageBox homeStorageBox)
                    {
                        itemCount += homeStorageBox.slots.Where((HomeStorageBoxSlot x) => x != null)
                            .Sum((HomeStorageBoxSlot boxSlot) => boxSlot.GetCount());
                    }
                }
            }

            var sceneCount = GameLocationService.GetLocationCountByModeTypeAndTemplateIndex(gameMode, gameWorldBase.MapData.currMapIndex);
            var saveTime = DateTime.FromBinary(gameWorldBase.SaveTimeLong);
            var worldSetting = gameWorld.WorldSetting;
            // A custom world setting is reported with the Exterme difficulty value. Otherwise the
            // preset index is shown.
            var isCustomSetting = worldSetting.settingType == WorldSettingSourceType.Custom;
            if (gameWorldBase is StoryModeGameWorld story)
            {
                // Dictionary.Add throws on a key that is already present, so ClearChapterSave must
                // run before the same save id is parsed again.
                if (story.TryGetChapterSave(out var data))
                {
                    var save = WorldSaveBytesToStoryModeGameWorld(data);
                    ChapterSave.Add(saveId, save);
                }
            }

            return new SaveItem()
            {
                isBroken = false,
                id = slot,
                day = (int)day,
                hour = hour,
                minute = minute,
                itemCount = itemCount,
                sceneCount = sceneCount,
                difficultyLevel = isCustomSetting ? (int)DifficultyType.Exterme : worldSetting.presetIndex,
                saveTime = saveTime,
                isAutoSave = isAutoSave,
                isEndlessModeSave = gameMode == GameModeType.EndlessMode,
                remainRetryCount = gameWorldBase is EndlessModeGameWorld endlessModeGameWorld 
                    ? maxRetryCount.Value - endlessModeGameWorld.hasRetryCount
                    : 0
            };
        }
        
        public void ClearChapterSave()
        {
            ChapterSave.Clear();
        }

        /// <summary>
        /// Does nothing when the generator asset has no entry for this level's id. Otherwise it
        /// marks every ResourceGenerator in the level as spawned, gathers the storage spots with
        /// random filling enabled, and hands them the level's item list.
        /// </summary>
        private void GenerateRandomResourceInLevel(Level level, ResourceGeneratorDataAsset generatorData)
        {
            if (!(generatorData.datas.FirstOrDefault(x => x.levelId == level.levelId) is { } generatorDataAssetData))
            {
                return;
            }

            foreach (var resourceGenerator in level.Actors.Values.Where(x=>x is ResourceGenerator).Cast<ResourceGenerator>())
            {
                resourceGenerator.spawned = true;
            }
            // 生成随机物品
            var valid = new HashSet<StorageSpot>();
            foreach (var storageSpot in level.Actors.Values.Where(x =>
                         x is StorageSpot { enableRandom: true }))
            {
                valid.Add(storageSpot as StorageSpot);
            }

            var stringBuilder = new System.Text.StringBuilder();
            stringBuilder.Append("GenerateRandomResourceInLevel,levelId:" + level.levelId + " \n");
            Debug.Log(stringBuilder.ToString());
            AllocateSuppliesToResourcePoints(valid, generatorDataAssetData.items);
        }

        /// <summary>
        /// Expands each item description into a pool entry with its full count and a new Guid. It
        /// then walks the spots in round-robin order, giving each spot with room one unit of a
        /// randomly chosen pool item. Each unit has count 1, the item's endurance and its own Guid.
        /// For example, A×2 and B×1 over spots S0 and S1 gives S0, S1, then S0 again.
        /// </summary>
        public static void AllocateSuppliesToResourcePoints(
            HashSet<StorageSpot> allStorageSpot,
            IEnumerable<ItemDescription> items)
        {
            var remainItems = new List<ItemInfo>();
            foreach (var item in items)
            {
                var itemInfo = new ItemInfo()
                {
                    itemId = item.ItemId,
                    count = item.Count,
                    endurance = item.Endurance,
                    serializableGuid = Guid.NewGuid().ToString()
                };
                remainItems.Add(itemInfo);
            }

            var enableRandomSpots = allStorageSpot.Where(x=>x.enableRandom).ToArray();
            var spotIndex = 0;
            var enableRandomSpotsCount = 0;
            // Full spots are skipped and counted. The count resets whenever the index wraps to 0,
            // so the loop stops either when the pool is empty or when one full pass starting at
            // index 0 finds every spot full. Anything left in the pool is discarded.
            while (remainItems.Count > 0)
            {
                var spot = enableRandomSpots[spotIndex];
                if (spot.IsFull)
                {
                    enableRandomSpotsCount++;
                    if (enableRandomSpotsCount == enableRandomSpots.Length)
                    {
                        break;
                    }
                    spotIndex++;
                    if (spotIndex == enableRandomSpots.Length)
                    {
                        spotIndex = 0;
                        enableRandomSpotsCount = 0;
                    }
                    continue;
                }
                var randomSelectItemIndex = Random.Range(0, remainItems.Count);
                var randomSelectItem = remainItems[randomSelectItemIndex];
                var distributeItemInfo = new ItemInfo()
                {
                    itemId = randomSelectItem.itemId,
                    count = 1,
                    endurance = randomSelectItem.endurance,
                    serializableGuid = Guid.NewGuid().ToString()
                };
                spot.AddItem(distributeItemInfo);
                randomSelectItem.count--;
                if (randomSelectItem.count == 0)
                {
                    remainItems.RemoveAt(randomSelectItemIndex);
                }
                else
                {
                    // The decremented entry is written back into the list so the lower count
                    // sticks even if ItemInfo is copied by value.
                    remainItems[randomSelectItemIndex] = randomSelectItem;
                }

                spotIndex++;
                if (spotIndex == enableRandomSpots.Length)
                {
                    spotIndex = 0;
                    enableRandomSpotsCount = 0;
                }
            }

            // Any spot still empty after distribution logs a warning with its Guid.
            foreach (var resourcePointActor in allStorageSpot)
            {
                if (resourcePointActor.IsEmpty)
                {
                    Debug.LogWarning($"StorageSpot:{new Guid(resourcePointActor.GetSerializedId())} 为空");
                }
            }

            remainItems.Clear();
        }

        private GameWorldBase CreateWorldSaveData(GameModeType gameMode,
            WorldSetting setting, 
            GameWorldBase worldToInherit = null)=>
            CreateWorldSaveData(gameMode, setting, SingletonData.NpcTemplateDatabase, worldToInherit);
        
        /// <summary>
        /// Builds a new world. Any mode other than endless produces a story world. The map comes
        /// from a generator seeded with the current time ticks cast to int, and the seed is kept in
        /// mapSeed. Inventory, NPC table, start time, characters, locations, levels with random
        /// resources, passwords and default unlocks follow. When worldToInherit is given, skills,
        /// experience, bag size and allowed inventory items carry over.
        /// </summary>
        public GameWorldBase CreateWorldSaveData(GameModeType gameMode,
            WorldSetting setting,
            NpcTemplateDatabase npcTemplateDatabase, 
            GameWorldBase worldToInherit = null)
        {
            GameWorldBase newWorld = gameMode switch
            {
                GameModeType.StoryMode => new StoryModeGameWorld(),
                GameModeType.EndlessMode => new EndlessModeGameWorld(),
                _ => new StoryModeGameWorld()
            };
            newWorld.serializedVersion = LoadSaveSystem.CurrentSerializedVersion;
            newWorld.SetWorldSetting(setting);
            newWorld.SetMainCharacter(defaultMainCharacter);
            newWorld.InitializeCar(mapSystem.GetCarInitSlotCount());
            newWorld.BELNEZACountDownTime = SingletonData.GameSetting.countDownTimeBELNEZA;
            var seed = (int)DateTime.Now.Ticks;
            var mapGrid = mapSystem.MapGenerator.Generate(seed);
            newWorld.hasUnlockedLocations.Add("Location_Home");
            newWorld.mapSeed = seed;
            for (var i = 0; i < mapGrid.Width; i++)
            {
                for (var j = 0; j < mapGrid.Height; j++)
                {
                    var cell = mapGrid.GetCell(i, j);
                    // Empty cells, "?" cells and "Dungeon" cells are not placed. Every other cell
                    // name must be unique, because Dictionary.Add throws on a repeated key.
                    if (string.IsNullOrEmpty(cell) || cell == "?" || cell == "Dungeon")
                        continue;
                    newWorld.map.Add(cell, new Vector2Int(i, j));
                }
            }
            
            newWorld.commonInventory = CreateInitInventory();
            newWorld.commonInventory.World = newWorld;
            var npcTable = new RTD_NPCTable();
            foreach (var npcTemplate in npcTemplateDatabase.GetAllData())
            {
                npcTable.npsList.Add(npcTemplate.GetNpcInitSave());
            }
            newWorld.npcTable = npcTable;
            // With initTime at 28800 and the hour formula in ParseSavePackage, a new world shows
            // day 1 at 08:00, provided a day is longer than 28800 ticks.
            newWorld.timeTick = initTime;
            newWorld.MapData = new RTD_MapSaveData
            {
                currMapIndex = Random.Range(0, 3)
            };
            newWorld.storyline = new StorylineSaveData();
            newWorld.noteBooks = new RTD_NoteBooks();
            newWorld.dicoveredItem = new Dictionary<string, bool>();
            newWorld.affectionEvent = new RTD_CodyAffectionEvent();
            newWorld.statisticsLibrary = new StatisticsLibrary();
            // Characters must exist before the start skills are applied to cody's skill database.
            SetupAnlingAndCody(newWorld);
            Cody cody = newWorld.cody;
            // Start skills apply only when the count is above 0 and the list is non-null. Every
            // listed skill is then set to level 1, whatever the count value is.
            if (setting.codyStartSkillCount > 0 && setting.codyStartSkills != null)
            {
                foreach (var skill in setting.codyStartSkills)
                {
                    cody.skillDatabase.SetSkillLevel(skill, 1);
                }
            }
            GenerateLocations(newWorld);
            GenerateLevels(newWorld);
            // Random resources are generated for every level of a new world. Loaded worlds only
            // get them for the beach levels re-cloned in the version-below-6 upgrade.
            foreach (var level in newWorld.levels.Values)
            {
                GenerateRandomResourceInLevel(level, resourceGeneratorDataAsset);
            }
            GeneratePasswords(newWorld);
            if (newWorld is StoryModeGameWorld storyModeGameWorld)
            {
                foreach (var unlockedLocation in defaultUnlockedLocations)
                {
                    storyModeGameWorld.unlockedLocationDic[unlockedLocation] = true;
                }
            }
            else if (newWorld is EndlessModeGameWorld endlessModeGameWorld)
            {
                foreach (var unlockedLocation in defaultUnlockedLocations)
                {
                    endlessModeGameWorld.unlockedLocations.Add(unlockedLocation);
                }
            }
            if (worldToInherit != null)
            {
                newWorld.anling.baseBagSlotCount = worldToInherit.anling.baseBagSlotCount;
                worldToInherit.cody.skillDatabase.CopyTo(newWorld.cody.skillDatabase);
                newWorld.cody.craftExp = worldToInherit.cody.craftExp;
                newWorld.cody.survivalExp = worldToInherit.cody.survivalExp;
                newWorld.cody.combatExp = worldToInherit.cody.combatExp;
                newWorld.anling.baseBagSlotCount = worldToInherit.anling.baseBagSlotCount;
                // Inherited items are the non-empty slots of the previous inventory whose item id
                // matches none of cantInheritItemIds. The ItemId values are compared after an
                // explicit cast to string.
                newWorld.InheritItems = worldToInherit.commonInventory.GetAllSlots()
                    .Where((x) => !x.IsEmpty() && this.cantInheritItemIds.All(id => (string)id != x.Item.itemId))
                    .Select((InventoryItemSlot x) => x.GetItem()).ToArray();
            }
            return newWorld;
        }

        /// <summary>
        /// Both characters start in "AnLing_House_L2" at "SpawnPoint_2" with 12 bag slots. Each
        /// recognised attribute id in the config gets a new GameUserAttribute, with its range taken
        /// from attributeDatabase and its starting value from the config. Unrecognised ids and null
        /// ids are skipped.
        /// </summary>
        private void SetupAnlingAndCody(GameWorldBase newWorld)
        {
            Anling anling = new Anling
            {
                baseBagSlotCount = 12,
                CurrentLevelId = "AnLing_House_L2",
                spawnPointId = "SpawnPoint_2"
            };
            Cody cody = new Cody
            {
                baseBagSlotCount = 12U,
                CurrentLevelId = "AnLing_House_L2",
                spawnPointId = "SpawnPoint_2"
            };
            foreach (RTD_UserAttributes.AttributeCell attributeCell in characterInitConfig._members[0]._UserAttributes._attribute)
            {
                AttributeData data = attributeDatabase.GetData(attributeCell._attributeId);
                string attributeId = attributeCell._attributeId;
                if (attributeId != null)
                {
                    // Every recognised case except "Virus" continues to the next cell. "Virus"
                    // breaks out of the switch instead, so the block after the switch runs only
                    // for the virus attribute.
                    switch (attributeId)
                    {
                        case "Hp":
                            anling.HpAttribute = new GameUserAttribute(attributeCell._attributeId);
                            anling.HpAttribute.SetRangeValue(data._minValue, data._maxValue);
                            anling.HpAttribute.CurrentValue = attributeCell._attributeValue;
                            continue;
                        case "Hunger":
                            anling.HungerAttribute = new GameUserAttribute(attributeCell._attributeId);
                            anling.HungerAttribute.SetRangeValue(data._minValue, data._maxValue);
                            anling.HungerAttribute.CurrentValue = attributeCell._attributeValue;
                            continue;
                        case "Thirsty":
                            anling.ThirstyAttribute = new GameUserAttribute(attributeCell._attributeId);
                            anling.ThirstyAttribute.SetRangeValue(data._minValue, data._maxValue);
                            anling.ThirstyAttribute.CurrentValue = attributeCell._attributeValue;
                            continue;
                        case "SleepFlag":
                            anling.SleepFlagAttribute = new GameUserAttribute(attributeCell._attributeId);
                            anling.SleepFlagAttribute.SetRangeValue(data._minValue, data._maxValue);
                            anling.SleepFlagAttribute.CurrentValue = attributeCell._attributeValue;
                            continue;
                        case "Temperature":
                            anling.TemperatureAttribute = new GameUserAttribute(attributeCell._attributeId);
                            anling.TemperatureAttribute.SetRangeValue(data._minValue, data._maxValue);
                            anling.TemperatureAttribute.CurrentValue = attributeCell._attributeValue;
                            continue;
                        case "State":
                            anling.state = new GameUserAttribute(attributeCell._attributeId);
                            anling.state.SetRangeValue(data._minValue, data._maxValue);
                            anling.state.CurrentValue = attributeCell._attributeValue;
                            continue;
                        case "Virus":
                            break;
                        default:
                            continue;
                    }
                    anling.virus = new GameUserAttribute(attributeCell._attributeId);
                    anling.virus.SetRangeValue(data._minValue, data._maxValue);
                    anling.virus.CurrentValue = attributeCell._attributeValue;
                }
            }
            foreach (RTD_UserAttributes.AttributeCell attributeCell in characterInitConfig._members[1]._UserAttributes._attribute)
            {
                AttributeData data = attributeDatabase.GetData(attributeCell._attributeId);
                string attributeId = attributeCell._attributeId;
                if (attributeId != null)
                {
                    // Same pattern as for anling. Only "PressureDirection" breaks out of the
                    // switch to reach the block after it.
                    switch (attributeId)
                    {
                        case "Hp":
                            cody.HpAttribute = new GameUserAttribute(attributeCell._attributeId);
                            cody.HpAttribute.SetRangeValue(data._minValue, data._maxValue);
                            cody.HpAttribute.CurrentValue = attributeCell._attributeValue;
                            continue;
                        case "Hunger":
                            cody.HungerAttribute = new GameUserAttribute(attributeCell._attributeId);
                            cody.HungerAttribute.SetRangeValue(data._minValue, data._maxValue);
                            cody.HungerAttribute.CurrentValue = attributeCell._attributeValue;
                            continue;
                        case "Thirsty":
                            cody.ThirstyAttribute = new GameUserAttribute(attributeCell._attributeId);
                            cody.ThirstyAttribute.SetRangeValue(data._minValue, data._maxValue);
                            cody.ThirstyAttribute.CurrentValue = attributeCell._attributeValue;
                            continue;
                        case "SleepFlag":
                            cody.SleepFlagAttribute = new GameUserAttribute(attributeCell._attributeId);
                            cody.SleepFlagAttribute.SetRangeValue(data._minValue, data._maxValue);
                            cody.SleepFlagAttribute.CurrentValue = attributeCell._attributeValue;
                            continue;
                        case "Temperature":
                            cody.TemperatureAttribute = new GameUserAttribute(attributeCell._attributeId);
                            cody.TemperatureAttribute.SetRangeValue(data._minValue, data._maxValue);
                            cody.TemperatureAttribute.CurrentValue = attributeCell._attributeValue;
                            continue;
                        case "Affection":
                            cody.affection = new GameUserAttribute(attributeCell._attributeId);
                            cody.affection.SetRangeValue(data._minValue, data._maxValue);
                            cody.affection.CurrentValue = attributeCell._attributeValue;
                            continue;
                        case "Health":
                            cody.health = new GameUserAttribute(attributeCell._attributeId);
                            cody.health.SetRangeValue(data._minValue, data._maxValue);
                            cody.health.CurrentValue = attributeCell._attributeValue;
                            continue;
                        case "Pressure":
                            cody.pressure = new GameUserAttribute(attributeCell._attributeId);
                            cody.pressure.SetRangeValue(data._minValue, data._maxValue);
                            cody.pressure.CurrentValue = attributeCell._attributeValue;
                            continue;
                        case "PressureDirection":
                            break;
                        default:
                            continue;
                    }
                    cody.pressureDirection = new GameUserAttribute(attributeCell._attributeId);
                    cody.pressureDirection.SetRangeValue(data._minValue, data._maxValue);
                    cody.pressureDirection.CurrentValue = attributeCell._attributeValue;
                }
            }
            // The characters are attached to the world only after all attributes are set,
            // replacing any characters it already had.
            newWorld.anling = anling;
            newWorld.cody = cody;
        }

       

        private IWorld GetCurrentWorld()
        {
            return GameWorldBase.Instance;
        }

        /// <summary>
        /// Adds an empty WorldLocation only for ids the world lacks, so saved location state is
        /// kept. Taking the ids as an array means a change to the database during the loop does not
        /// affect this pass.
        /// </summary>
        private void GenerateLocations(GameWorldBase newWorld)
        {
            foreach (string text in GetAllLocationIds().ToArray())
            {
                if (!newWorld.locations.ContainsKey(text))
                {
                    newWorld.locations[text] = new WorldLocation
                    {
                        locationId = text
                    };
                }
            }
        }

        /// <summary>
        /// Clones only levels the world does not have. Saved levels are never replaced here, so
        /// template changes reach old saves only as newly added levels, apart from the beach
        /// re-clone in UpgradeWorldCommon.
        /// </summary>
        private void GenerateLevels(GameWorldBase newWorld)
        {
            foreach (var level in levelData.levels)
            {
                if (!newWorld.levels.TryGetValue(level.levelId, out _))
                {
                    var newLevel = level.Clone();
                    LoadSaveSystem.UpgradeLevelCommon(newLevel);
                    newWorld.AddLevel(newLevel);
                }
            }
        }

        /// <summary>
        /// Yields the ids lazily in database order.
        /// </summary>
        private IEnumerable<string> GetAllLocationIds()
        {
            for (var i = 0; i < locationDatabase.Locations.Count; i++)
            {
                yield return locationDatabase.Locations[i].locationId;
            }
        }

        /// <summary>
        /// Replaces the in-memory public save with a fresh one. Nothing is written to disk here.
        /// </summary>
        private void CreatePublicSave()
        {
            PublicSave.Instance = new PublicSave();
        }

        /// <summary>
        /// New worlds and loaded worlds without an inventory both use this same factory call, so
        /// they start with the same layout.
        /// </summary>
        private static CommonInventory CreateInitInventory()
        {
            return CommonInventory.InventoryFactory.CreateInventory(12, 12);
        }

        /// <summary>
        /// Returns the three stored digits of a password. An unknown id logs an error and returns
        /// (0, 0, 0). This needs a loaded world.
        /// </summary>
        private (int, int, int) GetPassword(string passwordId)
        {
            if (GameWorldBase.Instance.passwordDic.TryGetValue(passwordId, out var password))
            {
                return (password.num1, password.num2, password.num3);
            }

            Debug.LogError($"找不到pwdId为{passwordId}的密码");
            return (0, 0, 0);
        }

        /// <summary>
        /// Deletes only the main save file. Any ".backup" beside it remains, so RecoverWorldSave
        /// could still restore it.
        /// </summary>
        private void DeleteSave(GameModeType gameMode, string saveId)
        {
            var filePath = string.Empty;
            switch (gameMode)
            {
                case GameModeType.StoryMode:
                    filePath = GetStoryModeWorldFileFullPath(saveId);
                    break;
                case GameModeType.EndlessMode:
                    filePath = GetEndlessModeWorldFileFullPath(saveId);
                    break;
            }

            if (string.IsNullOrEmpty(filePath))
            {
                Debug.LogError($"无法删除存档{saveId}");
                return;
            }

            PlatformFiles.DeleteFile(filePath);
        }

        private string GetCurrentWorldSaveId()
        {
            return GameWorldBase.Instance.saveId;
        }

        private string GetAnlingLevelId() => GameWorldBase.Instance.anling.CurrentLevelId;

        private string GetCodyLevelId() => GameWorldBase.Instance.cody.CurrentLevelId;

        private void SetCodyLevelId(string targetLevelId)
        {
            GameWorldBase.Instance.cody.CurrentLevelId = targetLevelId;
        }

        /// <summary>
        /// Acts only when no public save is in memory. A missing file leads to a fresh save that is
        /// written immediately; otherwise the file is loaded with backup fallback.
        /// </summary>
        private void EnsurePublicSaveLoaded()
        {
            if (PublicSave.Instance == null)
            {
                if (!PlatformFiles.FileExist(GetPublicSavePath()))
                {
                    CreatePublicSave();
                    SavePublicSave();
                }
                else
                {
                    LoadPublicSave();
                }
            }
        }

        /// <summary>
        /// When no world is in memory, loads the story "auto" save if it exists. Otherwise it
        /// creates a Normal-preset story world and places anling, and cody unless cody has left or
        /// is sick, on the current level. That world is saved as "auto" and loaded back, so it
        /// passes through the same repair pipeline as any file. The loaded flag is set even when a
        /// world was already present.
        /// </summary>
        private void EnsureWorldLoaded()
        {
            if (GameWorldBase.Instance == null)
            {
                var isHaveWorldFile = false;
                if (PlatformFiles.FileExist(GetStoryModeWorldFileFullPath("auto")))
                {
                    LoadSavedWorld(GameModeType.StoryMode, "auto");
                    isHaveWorldFile = true;
                }

                if (!isHaveWorldFile)
                {
                    LogService.Log("自动创建World", default(LogLabelType));
                    var setting = DifficultyService.GetPresetWorldSetting(DifficultyType.Normal);
                    var newWorld = CreateWorldSaveData(GameModeType.StoryMode, setting);
                    (newWorld.Anling as Anling)!.CurrentLevelId = LevelService.GetCurrentLevelId();
                    var cody = newWorld.Cody as Cody;
                    if (!cody.hasLeave && !cody.Sickness)
                    {
                        cody!.CurrentLevelId = LevelService.GetCurrentLevelId();
                    }

                    SaveWorld(newWorld, "auto");
                    LoadSavedWorld(GameModeType.StoryMode, "auto");
                }
            }
            _saveLoaded = true;
        }
        
        /// <summary>
        /// Produces the same bytes SaveWorld would write, but without a backup, a file write or a
        /// save-time stamp.
        /// </summary>
        public static byte[] SerializeWorld(GameWorldBase world)
        {
            return SerializationUtility.SerializeValue(world, DataFormat.Binary);
        }

        private bool CheckLevelShouldDoHerdRefresh(string levelId)
        {
            return false;
        }

        /// <summary>
        /// Checks the location's main scene and every sub-scene as "Level_" plus the scene id,
        /// combining the results with OR. A single true would make the whole result true.
        /// </summary>
        public bool CheckLocationShouldDoHerdRefresh(string locationId)
        {
            var locationDefine =
                GameLocationService.GetLocationDefineByLocationId(locationId);
            var refreshFromMainScene = CheckLevelShouldDoHerdRefresh("Level_" + locationDefine.sceneId);
            foreach (var subScene in locationDefine.subScenes)
            {
                refreshFromMainScene |= CheckLevelShouldDoHerdRefresh("Level_" + subScene);
            }

            return refreshFromMainScene;
        }

        private uint GetLevelHerdOverTime(string levelId)
        {
            return 0;
        }

        /// <summary>
        /// The public save sits at the root, and its backup is the same name with ".backup" added.
        /// </summary>
        private string GetPublicSavePath()
        {
            return "Public.undying";
        }

        /// <summary>
        /// Copies the current file to the backup before overwriting it. With no public save in
        /// memory, it logs an error and writes nothing.
        /// </summary>
        private void SavePublicSave()
        {
            if (PublicSave.Instance == null)
            {
                Debug.LogError("PublicSave.Instance为空");
                return;
            }

            BackupPublicSave();
            byte[] bytes = SerializationUtility.SerializeValue(PublicSave.Instance, DataFormat.Binary);
            PlatformFiles.WriteBytesToFile(GetPublicSavePath(), bytes);
        }

        private string GetHeadSetId()
        {
            return PublicSave.Instance.headSetId;
        }

        /// <summary>
        /// Each headset change is written to disk at once.
        /// </summary>
        private void SetHeadSetId(string newHeadSetId)
        {
            PublicSave.Instance.headSetId = newHeadSetId;
            SavePublicSave();
        }

        private void UnlockEndlessMode()
        {
            PublicSave.Instance.endlessModeUnlocked = true;
            SavePublicSave();
        }

        private bool CheckEndlessModeUnlocked()
        {
            return PublicSave.Instance.endlessModeUnlocked;
        }

        /// <summary>
        /// Appends the record, creating the list first if needed, and persists through
        /// PublicSaveService.Save.
        /// </summary>
        private void AddEndlessModeRecord(EndlessModeRecord record)
        {
            if (PublicSave.Instance.endlessModeRecords == null)
            {
                PublicSave.Instance.endlessModeRecords = new List<EndlessModeRecord>();
            }

            PublicSave.Instance.endlessModeRecords.Add(record);
            PublicSaveService.Save();
        }

        /// <summary>
        /// Returns a copy of the records, so changing the returned array does not change the saved
        /// list.
        /// </summary>
        private EndlessModeRecord[] GetAllEndlessModeRecords()
        {
            if (PublicSave.Instance.endlessModeRecords == null)
            {
                PublicSave.Instance.endlessModeRecords = new List<EndlessModeRecord>();
            }

            return PublicSave.Instance.endlessModeRecords.ToArray();
        }

        /// <summary>
        /// An index at or past the end logs an error and leaves the records unchanged. A valid
        /// removal is persisted at once.
        /// </summary>
        private void DeleteEndlessModeRecord(int index)
        {
            if (PublicSave.Instance.endlessModeRecords == null)
            {
                PublicSave.Instance.endlessModeRecords = new List<EndlessModeRecord>();
            }

            if (index >= PublicSave.Instance.endlessModeRecords.Count)
            {
                Debug.LogError("index超出范围");
                return;
            }

            PublicSave.Instance.endlessModeRecords.RemoveAt(index);
            PublicSaveService.Save();
        }

        /// <summary>
        /// Uses the same bounds rule as deletion. The slot at targetIndex is overwritten and the
        /// change is persisted.
        /// </summary>
        private void ReplaceEndlessModeRecord(EndlessModeRecord newRecord, int targetIndex)
        {
            if (PublicSave.Instance.endlessModeRecords == null)
            {
                PublicSave.Instance.endlessModeRecords = new List<EndlessModeRecord>();
            }

            if (targetIndex >= PublicSave.Instance.endlessModeRecords.Count)
            {
                Debug.LogError("index超出范围");
                return;
            }

            PublicSave.Instance.endlessModeRecords[targetIndex] = newRecord;
            PublicSaveService.Save();
        }

        private bool CheckHiddenFoodIsRecorded(string itemId)
        {
            if (PublicSave.Instance.hiddenFoodRecords == null)
            {
                PublicSave.Instance.hiddenFoodRecords = new List<string>();
            }

            return PublicSave.Instance.hiddenFoodRecords.Contains(itemId);
        }

        /// <summary>
        /// Records each item id once. The change is not written here, so it reaches disk with the
        /// next public save.
        /// </summary>
        private void RecordHiddenFood(string itemId)
        {
            if (PublicSave.Instance.hiddenFoodRecords == null)
            {
                PublicSave.Instance.hiddenFoodRecords = new List<string>();
            }

            if (!PublicSave.Instance.hiddenFoodRecords.Contains(itemId))
            {
                PublicSave.Instance.hiddenFoodRecords.Add(itemId);
            }
        }

        /// <summary>
        /// Creates and writes a fresh public save when the file is missing. It then parses the
        /// file. If parsing fails, it copies the backup over the file and parses again. If that
        /// still fails, an empty PublicSave is used in memory only. The parsed or fallback save
        /// replaces whatever CreatePublicSave set.
        /// </summary>
        private void LoadPublicSave()
        {
            var publicSaveFilePath = GetPublicSavePath();
            if (!PlatformFiles.FileExist(publicSaveFilePath))
            {
                CreatePublicSave();
                SavePublicSave();
            }

            var data = PlatformFiles.ReadBytesFromFile(publicSaveFilePath);
            var publicSaveData = PublicSaveBytesToSaveData(data);
            if (publicSaveData == null)
            {
                RecoverPublicSave();
                data = PlatformFiles.ReadBytesFromFile(publicSaveFilePath);
                publicSaveData = PublicSaveBytesToSaveData(data);
            }

            if (publicSaveData == null)
            {
                publicSaveData = new PublicSave();
            }

            PublicSave.Instance = publicSaveData;
        }

        /// <summary>
        /// Copies the current file as it is, without checking that it parses. This differs from
        /// BackupWorld, which validates before copying.
        /// </summary>
        private void BackupPublicSave()
        {
            var publicSaveFilePath = GetPublicSavePath();
            var publicSaveBackupFilePath = publicSaveFilePath + ".backup";
            if (PlatformFiles.FileExist(publicSaveFilePath))
            {
                var data = PlatformFiles.ReadBytesFromFile(publicSaveFilePath);
                PlatformFiles.WriteBytesToFile(publicSaveBackupFilePath, data);
            }
        }

        /// <summary>
        /// Copies the backup over the public file only when a backup exists. It does not parse
        /// either file; LoadPublicSave parses the result afterwards.
        /// </summary>
        private void RecoverPublicSave()
        {
            var publicSaveFilePath = GetPublicSavePath();
            var publicSaveBackupFilePath = publicSaveFilePath + ".backup";
            if (PlatformFiles.FileExist(publicSaveBackupFilePath))
            {
                Debug.LogError("使用备份PublicSave进行恢复");
                var data = PlatformFiles.ReadBytesFromFile(publicSaveBackupFilePath);
                PlatformFiles.WriteBytesToFile(publicSaveFilePath, data);
            }
        }

        /// <summary>
        /// A null or failing parse logs an error and returns null. A successful parse is stamped
        /// with the current version, and no upgrade steps run for the public save.
        /// </summary>
        private PublicSave PublicSaveBytesToSaveData(byte[] data)
        {
            try
            {
                var publicSave = SerializationUtility.DeserializeValue<PublicSave>(data, DataFormat.Binary);
                if (publicSave == null)
                {
                    Debug.LogError("解析PublicSave遇到错误");
                    return null;
                }

                publicSave.serializedVersion = CurrentSerializedVersion;
                return publicSave;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Debug.LogError("解析PublicSave遇到错误");
                return null;
            }
        }
    }
}
