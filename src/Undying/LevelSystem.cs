/*
 * Drives the life of a playable level: it finds the level id from the loaded scenes, runs an async
 * boot sequence, and supplies the handlers behind LevelService, WorldService, HomeService and one
 * CharacterService hook. OnLoad caches the level id and registers those handlers. OnMonoStart then
 * runs BootSequence, which waits for the file system, singleton scene and mode systems. It then
 * binds the persistent Level record, spawns party members and moves the game state through
 * Resource_Ready, Game_Ready and LevelLoaded. Travel methods write destination level and spawn ids
 * into the world's character records before the loading screen switches scenes. The resource
 * helpers count resource points and keep per-location red-point marks in the world save.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Bolt;
using Ludiq;
using Cysharp.Threading.Tasks;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

#region

using Undying.Actor;
using Undying.Animal;
using Undying.GameCharacter;
using Undying.GameCharacter.Enemy;
using Undying.GameCharacter.Performance;
using Undying.GameCharacter.Player;
using Undying.GameSystem;
using Undying.Inventory.Core;
using Undying.Item;
using Undying.Service;
using Undying.Systems;
using Undying.World;
using Random = UnityEngine.Random;

#endregion

namespace Undying
{
    /// <summary>
    /// Created as a ScriptableObject asset, so instance fields such as the dungeon hp record live
    /// on that asset rather than on a scene object.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Systems/LevelSystem")]
    public class LevelSystem : GameSystemBase
    {
        /// <summary>
        /// Static flag that Reload clears whenever the runtime subsystems register, so a play
        /// session never inherits the value from an earlier one.
        /// </summary>
        public static bool _firstEnterLevel;
        /// <summary>
        /// Set in OnLoad; it holds the most recently loaded asset.
        /// </summary>
        public static LevelSystem Instance;

        /// <summary>
        /// Shared atom variable that receives the cached level id in OnLoad, but only when that id
        /// is not empty.
        /// </summary>
        [SerializeField] private StringVariable currentLevelIdVariable;
        /// <summary>
        /// Source for _configLookUp, which supplies the zombie herd resource point counts per level
        /// id.
        /// </summary>
        [SerializeField] private LevelTotalResourcePointCountConfig config;
        /// <summary>
        /// Physics layers searched by ScanAliveEnemiesCount.
        /// </summary>
        [SerializeField] private LayerMask enemyLayerMask;
        [SerializeField] private bool printLog;

        [SerializeField] private PlayerSpawnSystem playerSpawnSystem;
        [SerializeField] private MapSystem mapSystem;
        /// <summary>
        /// Fixed order in which GetTravelCharacters looks at the two party members.
        /// </summary>
        public static MemberType[] AnlingAndCody = { MemberType.Anling, MemberType.Cody };

        /// <summary>
        /// Every ResourceType value in declaration order, built in OnLoad;
        /// CalculateLocationResourceStatisticsInfos emits one entry per element.
        /// </summary>
        private ResourceType[] _resourceTypes;
        /// <summary>
        /// Keyed by level id; when the config has duplicate ids, the later entry replaces the
        /// earlier one.
        /// </summary>
        private Dictionary<string, LevelTotalResourcePointCountConfig.ConfigItem> _configLookUp;
        /// <summary>
        /// Created only when a boot sequence starts; OnUnload cancels it so that the pending waits
        /// in BootSequence throw instead of running on.
        /// </summary>
        private CancellationTokenSource _bootSequenceTokenSource;

        /// <summary>
        /// Exact level ids treated as indoor by CheckIsInDoorLevel.
        /// </summary>
        [SerializeField] private List<string> indoorLevels = new List<string>();

        /// <summary>
        /// Hp of each party member captured on entering a dungeon, read back by
        /// HandleTravelDungeonGameOver when it revives a character.
        /// </summary>
        private readonly Dictionary<MemberType, float> _enterDungeonHpValueDic =
            new Dictionary<MemberType, float>();

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Reload()
        {
            // Runs before any scene loads, so this static is reset even when the runtime keeps
            // statics between play sessions.
            _firstEnterLevel = false;
        }

        protected override void OnLoad()
        {
            // The steps run in a fixed order: the query buffer and service hooks come first,
            // because later callers reach this object through the static services.
            Instance = this;
            // Fixed buffer for the non-allocating sphere query, so at most 16 colliders are
            // examined per scan.
            _queryResult = new Collider[16];

            RegisterServiceImpl();

            _configLookUp = new Dictionary<string, LevelTotalResourcePointCountConfig.ConfigItem>();
            foreach (var configItem in config.configs) _configLookUp[configItem.levelId] = configItem;

            // The level id is read from the scene names once and then cached; GetCurrentLevelId
            // returns this cached value for the rest of the scene's life.
            var levelId = GetLevelIdFromUnityScenes();
            _cachedLevelId = levelId;
            // Holds the id with its scene-name prefix restored, for example "Forest" becomes
            // "Level_Forest".
            _cachedLevelIdWithPrefix = "Level_" + _cachedLevelId;
            if (!string.IsNullOrEmpty(_cachedLevelId)) currentLevelIdVariable.Value = _cachedLevelId;

            // Round-trips every enum name back to its value; a name taken from GetNames always
            // parses, so the array holds each member once, in declaration order.
            _resourceTypes = Enum.GetNames(typeof(ResourceType)).Select(x => Enum.TryParse(x, out ResourceType t)
                ? t
                : ResourceType.Other).ToArray();
        }

        protected override void OnMonoStart()
        {
            // With no level scene, or on the boot screen, the boot sequence is skipped and the
            // state jumps straight to LevelLoaded.
            if (!string.IsNullOrEmpty(_cachedLevelId) && _cachedLevelId != "SceneBootScreen")
            {
                _bootSequenceTokenSource = new CancellationTokenSource();
                var levelBase = LevelBase.Instance;
                // Runs fire-and-forget; only the token ties its lifetime to this system.
                BootSequence(levelBase, _bootSequenceTokenSource.Token).Forget();
            }
            else GameStateService.ChangeGameState(GameState.LevelLoaded);
        }

        /// <summary>
        /// Each await gates the next step: save data is loaded only after the file system and
        /// singleton scene are ready, the level is bound only after the world is loaded, and
        /// characters spawn only after systems start running. Cancellation from OnUnload ends the
        /// sequence at the next wait.
        /// </summary>
        private async UniTask BootSequence(LevelBase levelBase, CancellationToken token)
        {
            LogService.Log("Waiting File System Initializing...", LogLabelType.LevelSystem);
            await WaitFileSystemInitialized(token);
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            LogService.Log("Waiting Singleton Scene Initializing...", LogLabelType.LevelSystem);
            await WaitSingletonSceneInitialized(token, stopwatch);

            // Both saves must be loaded before PostWorldLoad fires, because the listeners and the
            // dungeon lookup below read GameWorldBase.Instance.
            SaveService.EnsurePublicSaveLoaded();
            SaveService.EnsureWorldLoaded();
            EventService.Trigger("PostWorldLoad");

            LogService.Log("Waiting Game Mode Specified System Initializing...", LogLabelType.LevelSystem);
            await WaitSpecifiedModeSystemGroupInitialized(token);

            LogService.Log("Initialize Location Module...", LogLabelType.LevelSystem);
            mapSystem.InitializeLocationModule();

            // 如果在地牢中
            if (DungeonService.InDungeon)
            {
                // Dungeon scenes get their owning location and a freshly rolled rewards rate on
                // the LevelBase object, reusing existing components when present.
                if (!levelBase.gameObject.TryGetComponent(out DungeonBelongTo dungeonBelongTo))
                    dungeonBelongTo = levelBase.gameObject.AddComponent<DungeonBelongTo>();
                // The dungeon's map position is parsed from the first member's stored level id and
                // matched against the world's dungeon list; when nothing matches, LocationId is
                // left unchanged.
                var pos = DungeonService.ParseStringToVector2Int(GameWorldBase.Instance.anling.CurrentLevelId);
                var dungeon = GameWorldBase.Instance.dungeons.FirstOrDefault(x => x.mapPos == pos);
                if (dungeon != null) dungeonBelongTo.LocationId = dungeon.belongTo;
                var dungeonRewardsRate = levelBase.gameObject.GetOrAddComponent<DungeonRewardsRate>();
                dungeonRewardsRate.Rate = DungeonService.CalculateRandomDungeonRewardsRate();
            }

            var currentLevelId = GetCurrentLevelId();
            LogService.Log("Bind Level To Scene...", LogLabelType.LevelSystem);
            // Binding has to come before SystemManager.StartRunning, so that running systems
            // already see the Level record for this scene.
            BindLevelToScene(currentLevelId);

            SystemManager.StartRunning();

            GameStateService.ChangeGameState(GameState.Resource_Ready);

            // The stopwatch restarts here, so the minimum wait further down is measured from this
            // point and not from the start of boot.
            stopwatch.Reset();
            stopwatch.Start();

            var spawnCharacters = new List<PlayerCharacter>();
            // When the level carries a DisableSpawnCharacterLevelCheck component, the requirement
            // that a member's stored level id matches this level is dropped.
            var levelCheck = !levelBase.TryGetComponent(out DisableSpawnCharacterLevelCheck _);
            spawnCharacters.AddRange(GetShouldSpawnCharacters(levelCheck));
            foreach (var character in spawnCharacters) Debug.Log(character);
            EventService.Trigger("PreSpawnCharacters");
            // When automatic spawning is off, Spawned is still set, so code that waits on it
            // treats spawning as done.
            if (!levelBase.DisableAutoCharacterSpawn)
                playerSpawnSystem.SpawnPlayerCharacters(spawnCharacters.Cast<IWorldCharacter>().ToArray());
            else PlayerSpawnSystem.Spawned = true;

            // Game_Ready must not fire before the dialogue runner exists and reports Ready.
            await UniTask.WaitUntil(
                () => Dialog_YarnConversation.Instance != null && Dialog_YarnConversation.Instance.Ready,
                PlayerLoopTiming.TimeUpdate, token);
            // Elapsed.Seconds is the whole-second component, so the condition holds once at least
            // two full seconds have passed since the restart.
            await UniTask.WaitUntil(() => stopwatch.Elapsed.Seconds > 1f, PlayerLoopTiming.TimeUpdate, token);

            GameStateService.ChangeGameState(GameState.Game_Ready);
            // A one-frame gap separates Game_Ready from LevelLoaded, so listeners of the first
            // state run before the second arrives.
            await UniTask.Yield();
            GameStateService.ChangeGameState(GameState.LevelLoaded);
            // Dungeon bookkeeping runs last, after the spawned members exist, because it reads
            // their current hp.
            if (DungeonService.InDungeon) OnEnterDungeon(spawnCharacters);
            EventService.Trigger("DialogChanged");
        }

        /// <summary>
        /// Picks the Level record to bind from the scene's LevelType. A Normal level uses the
        /// world's persistent record and creates it on the first visit. A NoPersistence level gets
        /// a new record that is never added to the world. Any other value, including the -1
        /// returned when no LevelInfo exists, binds null.
        /// </summary>
        private void BindLevelToScene(string levelId)
        {
            Level level = null;
            if (GetCurrentLevelType() == LevelType.Normal)
            {
                if (!GameWorldBase.Instance.ContainLevel(levelId))
                {
                    // Adding the record here is what later makes CheckHaveBeenToScene return true
                    // for this id.
                    var newLevel = new Level { levelId = levelId };
                    GameWorldBase.Instance.AddLevel(newLevel);
                }

                level = GameWorldBase.Instance.levels[levelId];
            }
            else if (GetCurrentLevelType() == LevelType.NoPersistence)
            {
                level = new Level { levelId = levelId };
            }

            LevelBase.Instance.Bind(level);
        }

        /// <summary>
        /// Polls once per yield until the singleton scene reports initialized, logging the elapsed
        /// time on every pass.
        /// </summary>
        private static async Task WaitSingletonSceneInitialized(CancellationToken token, Stopwatch stopwatch)
        {
            while (!SingletonSceneService.CheckSingletonSceneInitialized())
            {
                LogService.Log($"Wait Singleton Scene,Time:{stopwatch.Elapsed.TotalSeconds}",
                    LogLabelType.LevelSystem);
                token.ThrowIfCancellationRequested();
                await Task.Yield();
            }
        }

        /// <summary>
        /// Polls until a SpecifiedModeSystemGroup instance exists; cancellation is checked before
        /// each yield.
        /// </summary>
        private static async Task WaitSpecifiedModeSystemGroupInitialized(CancellationToken token)
        {
            while (SpecifiedModeSystemGroup.Instance == null)
            {
                token.ThrowIfCancellationRequested();
                await Task.Yield();
            }
        }

        /// <summary>
        /// Polls until the platform file layer reports Inited, because the save loading that
        /// follows depends on it.
        /// </summary>
        private static async Task WaitFileSystemInitialized(CancellationToken token)
        {
            while (!PlatformFiles.Inited)
            {
                token.ThrowIfCancellationRequested();
                await Task.Yield();
            }
        }

        /// <summary>
        /// Moves the given characters' stored positions to a destination. Game time passes first.
        /// Then each traveller compares the location of its old level with the destination's
        /// location, and finally the stored level and spawn ids are overwritten. The comparison
        /// must happen before that last step, because it reads the old CurrentLevelId.
        /// </summary>
        private static void HandleTravel(IEnumerable<PlayerCharacter> travelCharacters, string destinationLevel,
            string destinationSpawnPoint, uint timeCostInMinutes)
        {
            var currentLevelId = LevelService.GetCurrentLevelId();

            CostTime(timeCostInMinutes);

            // The sequence is materialised once, so the loop and the update below enumerate the
            // same characters.
            var travelCharactersArray = travelCharacters as PlayerCharacter[] ?? travelCharacters.ToArray();
            foreach (var playerCharacter in travelCharactersArray)
            {
                var sameLocation = GameLocationService.GetLocationIdByLevelId(playerCharacter.CurrentLevelId) ==
                                   GameLocationService.GetLocationIdByLevelId(destinationLevel);
                if (!sameLocation)
                {
                    // Leaving a location clears the red-point marks of the location being left,
                    // which is the one holding the active level;
                    // CalculateLocationResourceStatisticsInfos rebuilds them later.
                    var locationId = GameLocationService.GetLocationIdByLevelId(currentLevelId);
                    if (GameWorldBase.Instance.locations.TryGetValue(locationId, out var location))
                        location.ResourceRedPointMarkDic.Clear();
                }

                // Characters without a live player object are skipped; the argument is true only
                // when the location changes.
                CharacterService.GetPlayer(playerCharacter.MemberType)
                    ?.PostChangeLevel(sameLocation == false);
            }

            UpdateCharactersLevelIdAndSpawnPoint(travelCharactersArray, destinationLevel, destinationSpawnPoint);
        }

        /// <summary>
        /// Writes into the world's own anling and cody records selected by MemberType, not into the
        /// passed objects. None and All are ignored, and any other member type throws.
        /// </summary>
        public static void UpdateCharactersLevelIdAndSpawnPoint(IEnumerable<PlayerCharacter> characters,
            string levelId, string spawnPoint)
        {
            foreach (var playerCharacter in characters)
                switch (playerCharacter.MemberType)
                {
                    case MemberType.Anling:
                        GameWorldBase.Instance.anling.CurrentLevelId = levelId;
                        GameWorldBase.Instance.anling.spawnPointId = spawnPoint;
                        Debug.Log($"set anling.currentLevelId = {levelId},set anling.spawnPointId = {spawnPoint}");
                        break;
                    case MemberType.Cody:
                        GameWorldBase.Instance.cody.CurrentLevelId = levelId;
                        GameWorldBase.Instance.cody.spawnPointId = spawnPoint;
                        Debug.Log($"set cody.currentLevelId = {levelId},set cody.spawnPointId = {spawnPoint}");
                        break;
                    case MemberType.None:
                    case MemberType.All: break;
                    default: throw new ArgumentOutOfRangeException(nameof(MemberType), playerCharacter.MemberType, null);
                }
        }

        protected override void OnUpdatePerSixtyTick()
        {
            // Each call adds 60 to leaveHomeTime while the player is away from home; nothing is
            // added before a world exists.
            if (GameWorldBase.Instance == null) return;
            if (!LevelService.CheckInHome()) GameWorldBase.Instance.leaveHomeTime += 60;
        }

        protected override void OnUnload()
        {
            // The state changes before cancellation, so listeners see Unloaded even if a boot
            // sequence is still waiting.
            GameStateService.ChangeGameState(GameState.Unloaded);
            _bootSequenceTokenSource?.Cancel();
        }

        /// <summary>
        /// 注册Service服务
        /// </summary>
        private void RegisterServiceImpl()
        {
            // Each hook points a static service delegate at this instance. Callers of those
            // services therefore reach whichever LevelSystem loaded last, and they fail to reach
            // one if they run before OnLoad.
            LevelService.GetCurrentLevelIdImpl = GetCurrentLevelId;
            LevelService.GoToLevelFromWorldMapImpl = GoToLevelFromWorldMap;
            LevelService.GotoLevelFromSameLocationImpl = GoToLevelFromSameLocation;
            LevelService.GoToDreamImpl = GoToDream;
            LevelService.GotoDungeonImpl = GotoDungeon;
            LevelService.CheckIsInDoorLevelImpl = CheckIsInDoorLevel;
            LevelService.BreakOneFacilityImpl = BreakOneFacility;
            LevelService.ScanAliveEnemiesCountImpl = ScanAliveEnemiesCount;
            LevelService.HandleTravelDungeonGameOverImpl = HandleTravelDungeonGameOver;
            LevelService.GetCurrentLevelTypeImpl = GetCurrentLevelType;
            LevelService.CheckCanChangeLevelImpl = CheckCanChangeLevel;

            WorldService.GetLocationResourcePointCountImpl = GetLocationResourcePointCount;
            WorldService.GetLocationTotalResourcePointCountImpl = GetLocationTotalResourcePointCount;
            WorldService.GetLevelNonEmptyResourcePointCountImpl = GetLevelNonEmptyResourcePointCount;
            WorldService.GetLevelTotalResourcePointCountImpl = GetLevelTotalResourcePointCount;
            WorldService.CheckHaveBeenToLocationImpl = CheckHaveBeenToLocation;
            WorldService.CheckHaveBeenToSceneImpl = CheckHaveBeenToScene;
            WorldService.GetLastTravelTimeStampImpl = GetLastTravelTimeStamp;
            WorldService.SetLastTravelTimeStampImpl = SetLastTravelTimeStamp;


            HomeService.GetCurrentBrokenCountImpl = GetCurrentBrokenCount;
            HomeService.RandomBreakOneDefenseImpl = RandomBreakOneDefense;
            HomeService.GetFixedDefenseCountImpl = GetFixedDefenseCount;
            HomeService.GetTotalDefenseCountImpl = GetTotalDefenseCount;

            // The single-argument overload is used here, so team checks always apply the level
            // match rule.
            CharacterService.CheckCharacterInTeamImpl = CheckShouldSpawnCharacter;
        }

        private bool CheckCanChangeLevel()
        {
            // Level changes are refused while the main player is running a command; with no main
            // player or no command, they are allowed.
            if (CharacterService.GetMainPlayer() != null && CharacterService.GetMainPlayer().CurrentCommand != null &&
                CharacterService.GetMainPlayer().CurrentCommand.Running) return false;
            return true;
        }

        /// <summary>
        /// 获取损坏的防御设施数量(只计算家园)
        /// </summary>
        private int GetCurrentBrokenCount()
        {
            // Counts FixableActors in the home level that are not Fine; returns 0 when the world
            // has no record of that level.
            var brokenCount = 0;
            if (GameWorldBase.Instance.levels.TryGetValue("AnLing_House_L1", out var currentLevel))
                currentLevel.ForEach(x =>
                {
                    if (x is FixableActor fixableActor && !fixableActor.Fine) brokenCount++;
                });

            return brokenCount;
        }

        /// <summary>
        /// 随机破坏防御设施（这里可能从任意场景中随机破坏）(只计算家园)
        /// </summary>
        private void RandomBreakOneDefense()
        {
            // Picks one fine, breakable FixableActor in the home level, chosen uniformly at
            // random, and breaks it. Its return materials go either straight into the live scene
            // or into a drop container in the saved level. The levels list holds at most the home
            // level.
            var allActors = new List<(Level, FixableActor)>();
            DynamicDropContainer dynamicDropContainer = null;

            var levels = new List<Level>();
            if (GameWorldBase.Instance.levels.TryGetValue("AnLing_House_L1", out var currentLevel))
            {
                levels.Add(currentLevel);
                // Only the first DynamicDropContainer is used; without one, no materials are
                // dropped at all.
                foreach (var actorKeyValuePair in currentLevel.Actors)
                    if (actorKeyValuePair.Value is DynamicDropContainer container)
                    {
                        dynamicDropContainer = container;
                        break;
                    }
            }

            foreach (var level in levels)
            foreach (var actorKeyValuePair in level.Actors)
                if (actorKeyValuePair.Value is FixableActor fixableActor && fixableActor.Fine &&
                    fixableActor.Breakable)
                    allActors.Add((level, fixableActor));

            if (allActors.Count > 0)
            {
                // Random.Range with int arguments excludes the upper bound, so the index always
                // falls within the list.
                var randomValue = allActors[Random.Range(0, allActors.Count)];
                var level = randomValue.Item1;
                var item = randomValue.Item2;

                // The material list is read before Break is called.
                var materialsWhenBroken = item.ReturnMaterialsWhenBroken;
                item.Break();

                Debug.Log($"破坏防御设施{item.ActorIdHash}");
                var currentLevelActorPos = item.Position;
                var currentLevelId = LevelService.GetCurrentLevelId();
                // When the broken actor's level is the one currently loaded, items are dropped
                // live; otherwise they are stored as ItemActors in the container.
                var inCurrentLevel = level.levelId == currentLevelId;

                if (materialsWhenBroken != null && dynamicDropContainer != null)
                    foreach (var itemInfo in materialsWhenBroken)
                        if (inCurrentLevel)
                            ItemService.DropItem(itemInfo, currentLevelActorPos, true);
                        else DropItem(dynamicDropContainer, itemInfo, currentLevelActorPos);

                //刷新表现
                EventService.Trigger("RefreshFacilities");
            }
        }

        /// <summary>
        /// 获取修复完成的防御设施数量(只计算家园)
        /// </summary>
        private int GetFixedDefenseCount()
        {
            // Counts only Defense-type FixableActors that are currently Fine.
            var count = 0;

            if (GameWorldBase.Instance.levels.TryGetValue("AnLing_House_L1", out var currentLevel))
                foreach (var actorKeyValuePair in currentLevel.Actors)
                    if (actorKeyValuePair.Value is FixableActor fixableActor &&
                        fixableActor.FixableObjectType == FixableObjectType.Defense &&
                        fixableActor.Fine)
                        count++;

            return count;
        }

        private int GetTotalDefenseCount()
        {
            // Counts every Defense-type IFixableActor, whatever its state, so subtracting
            // GetFixedDefenseCount from it gives the broken defenses.
            var count = 0;
            if (GameWorldBase.Instance.levels.TryGetValue("AnLing_House_L1", out var currentLevel))
                foreach (var actorKeyValuePair in currentLevel.Actors)
                    if (actorKeyValuePair.Value is IFixableActor fixableActor && fixableActor.FixableObjectType ==
                        FixableObjectType.Defense)
                        count++;

            return count;
        }

        private string GetCurrentLevelId()
        {
            // Returns the id cached in OnLoad: the scene name without "Level_" and "_FreeDemo", or
            // empty if no level scene was loaded.
            return _cachedLevelId;
        }

        private LevelInfo GetCurrentLevelInfo()
        {
            // Returns the first LevelInfo found on a root object of the level scene, or null when
            // there is no scene or no such component.
            var scene = LevelService.FindLevelScene();
            if (scene.HasValue)
            {
                var rootGameObjects = scene.Value.GetRootGameObjects();
                foreach (var rootGameObject in rootGameObjects)
                    if (rootGameObject.TryGetComponent<LevelInfo>(out var levelInfo))
                        return levelInfo;
            }

            return null;
        }

        /// <summary>
        /// A world-map trip costs timeCostInMinutes of game time, and travellers arrive at the
        /// "WorldMap" spawn point. In story mode an autosave runs first and the loading screen is
        /// given a duration of 1.
        /// </summary>
        private void GoToLevelFromWorldMap(string fromLevelId, string fromSpawnPointId, string toLevelId,
            uint timeCostInMinutes)
        {
            //切换场景前的一些状态处理
            (CharacterService.GetPartnerPlayer() as IPlayer)?.PreChangeLevel();
            // The partner's pre-change hook and the pre-change event both run before any stored
            // positions are rewritten.
            EventService.Trigger("Change_Scene_Pre", toLevelId);

            //处理角色位置转移逻辑;
            HandleTravel(GetTravelCharacters(), toLevelId, "WorldMap", timeCostInMinutes);
            //开始切换场景逻辑
            var autoSaveDuration = 0f;
            //暂时在这里判断是不是剧情模式,以后也许要移动到其他地方
            if (GameWorldBase.Instance is StoryModeGameWorld)
            {
                SaveService.AutoSave();
                autoSaveDuration = 1;
            }

            LoadingScreenService.EnterLoadingSwitchLevel(toLevelId, autoSaveDuration);
        }

        private void GoToLevelFromSameLocation(string fromLevelId, string fromSpawnPointId, string toLevelId,
            string toSpawnPointId)
        {
            // Moves every eligible traveller and leaves nobody behind.
            var travelCharacters = GetTravelCharacters();
            GoToLevelFromSameLocation(Array.Empty<PlayerCharacter>(), travelCharacters, fromLevelId,
                fromSpawnPointId, toLevelId, toSpawnPointId);
        }

        /// <param name="stayCharacters">将要留在当前场景的角色</param>
        /// <param name="travelCharacters">将会跟随去新的场景的角色</param>
        public void GoToLevelFromSameLocation(IEnumerable<PlayerCharacter> stayCharacters,
            IEnumerable<PlayerCharacter> travelCharacters, string fromLevelId, string fromSpawnPointId,
            string toLevelId, string toSpawnPointId)
        {
            // Accepts ids with or without the scene prefix, for example "Level_Cave" becomes
            // "Cave".
            toLevelId = toLevelId.Replace("Level_", string.Empty);
            //切换场景前的一些状态处理
            (CharacterService.GetPartnerPlayer() as IPlayer)?.PreChangeLevel();
            // Stayers and travellers, with duplicates removed by Union, first get the departure
            // spawn point. For travellers, HandleTravel then overwrites the world records with
            // toSpawnPointId.
            EventService.Trigger("Change_Scene_Pre", toLevelId);
            foreach (var characterBase in stayCharacters.Union(travelCharacters))
                characterBase.spawnPointId = fromSpawnPointId;

            //开始切换场景逻辑
            var autoSaveDuration = 0f;
            //暂时在这里判断是不是剧情模式,以后也许要移动到其他地方
            if (PerformanceService.InPerformance == false && GameWorldBase.Instance is StoryModeGameWorld)
            {
                // Autosave is skipped while a performance is running, even in story mode.
                SaveService.AutoSave();
                autoSaveDuration = 1;
            }

            //处理角色位置转移逻辑
            HandleTravel(travelCharacters, toLevelId, toSpawnPointId, 0);

            LoadingScreenService.EnterLoadingSwitchLevel(toLevelId, autoSaveDuration);
        }

        /// <summary>
        /// Travellers are recorded at fromLevelId and fromSpawnPoint, not at the dream. Their saved
        /// position therefore stays at the origin while dreamId is what actually loads.
        /// </summary>
        private void GoToDream(string fromLevelId, string fromSpawnPoint, string dreamId)
        {
            //切换场景前的一些状态处理
            (CharacterService.GetPartnerPlayer() as IPlayer)?.PreChangeLevel();
            EventService.Trigger("Change_Scene_Pre", fromLevelId);
            // Only the anling record gets the origin spawn point here, before HandleTravel sets it
            // for all travellers.
            GameWorldBase.Instance.anling.spawnPointId = fromSpawnPoint;
            //开始切换场景逻辑
            var autoSaveDuration = 0f;
            //暂时在这里判断是不是剧情模式,以后也许要移动到其他地方
            if (GameWorldBase.Instance is StoryModeGameWorld)
            {
                SaveService.AutoSave();
                autoSaveDuration = 1;
            }

            HandleTravel(GetTravelCharacters(), fromLevelId, fromSpawnPoint, 0);

            LoadingScreenService.EnterLoadingSwitchLevel(dreamId, autoSaveDuration);
        }

        /// <summary>
        /// Entering a dungeon records its event and switches scenes with no autosave, no travel
        /// time and no change to stored positions; BootSequence handles the rest after load.
        /// </summary>
        private void GotoDungeon(string dungeonId, DungeonEventBase dungeonEvent)
        {
            //切换场景前的一些状态处理
            (CharacterService.GetPartnerPlayer() as IPlayer)?.PreChangeLevel();
            EventService.Trigger("Change_Scene_Pre", dungeonId);

            var levelId = dungeonId;
            DungeonEventManager.SetAsCurrentEvent(dungeonEvent);

            LoadingScreenService.EnterLoadingSwitchLevel(levelId, 0f);
        }

        private static string GetLevelIdFromUnityScenes()
        {
            // Returns the first loaded scene whose name starts with "Level_", with that prefix and
            // any "_FreeDemo" removed, for example "Level_Forest_FreeDemo" becomes "Forest".
            // Returns empty when none matches.
            for (int k = 0, count = SceneManager.sceneCount; k < count; k++)
            {
                var scene = SceneManager.GetSceneAt(k);
                if (scene.name.StartsWith("Level_"))
                    return scene.name.Replace("Level_", string.Empty)
                        .Replace("_FreeDemo", string.Empty);
            }

            return string.Empty;
        }

        private bool CheckIsInDoorLevel(string levelId)
        {
            return indoorLevels.Contains(levelId);
        }

        private bool GetIsFromSleep()
        {
            return GameWorldBase.Instance.isFromSleep;
        }

        /// <summary>
        /// Adds up the non-empty, found resource points across the location's main scene and all of
        /// its sub-scenes.
        /// </summary>
        private int GetLocationResourcePointCount(string locationId)
        {
            var locationDefine = GameLocationService.GetLocationDefineByLocationId(locationId);
            var totalResourcePointCount = 0;
            totalResourcePointCount += GetLevelNonEmptyResourcePointCount(locationDefine.sceneId);
            foreach (var subScene in locationDefine.subScenes)
                totalResourcePointCount += GetLevelNonEmptyResourcePointCount(subScene);

            return totalResourcePointCount;
        }

        /// <summary>
        /// In a visited level, a StorageSpot counts when it is found and holds saved items, and an
        /// ItemActor counts when it is found and holds a non-null item. Points excluded from
        /// resource info are ignored.
        /// </summary>
        private int GetLevelNonEmptyResourcePointCount(string levelId)
        {
            var nonEmptyResourcePointCount = 0;
            if (GameWorldBase.Instance.levels.TryGetValue(levelId, out var level))
            {
                foreach (var actorKeyValuePair in level.Actors)
                    if (actorKeyValuePair.Value is IResourcePoint resourcePoint &&
                        resourcePoint.IncludedInResourceInfo)
                    {
                        if (resourcePoint is StorageSpot storageSpot)
                        {
                            if (storageSpot.savedItems.Count > 0 && storageSpot.isFound)
                                nonEmptyResourcePointCount++;
                            continue;
                        }

                        if (resourcePoint is ItemActor itemActor)
                        {
                            if (!itemActor.itemInfo.Equals(ItemInfo.Null) && itemActor.isFound)
                                nonEmptyResourcePointCount++;
                        }
                    }
            }
            else
            {
                // A level with no record falls back to the total count, which also returns 0 for a
                // missing record, so unvisited levels contribute 0.
                nonEmptyResourcePointCount = GetLevelTotalResourcePointCount(levelId);
            }

            return nonEmptyResourcePointCount;
        }

        private int GetLocationTotalResourcePointCount(string locationId)
        {
            var locationDefine = GameLocationService.GetLocationDefineByLocationId(locationId);
            var totalResourcePointCount = 0;
            totalResourcePointCount += GetLevelTotalResourcePointCount(locationDefine.sceneId);
            foreach (var subScene in locationDefine.subScenes)
                totalResourcePointCount += GetLevelTotalResourcePointCount(subScene);
            return totalResourcePointCount;
        }

        /// <summary>
        /// Counts found resource points whatever they contain, so for a visited level it is always
        /// at least the non-empty count.
        /// </summary>
        private int GetLevelTotalResourcePointCount(string levelId)
        {
            var totalResourcePointCount = 0;
            if (GameWorldBase.Instance.levels.TryGetValue(levelId, out var level))
                foreach (var actorKeyValuePair in level.Actors)
                    if (actorKeyValuePair.Value is IResourcePoint resourcePoint &&
                        resourcePoint.IncludedInResourceInfo)
                    {
                        if (resourcePoint is StorageSpot storageSpot)
                        {
                            if (!storageSpot.isFound)
                                continue;

                            totalResourcePointCount++;
                            continue;
                        }

                        if (resourcePoint is ItemActor itemActor)
                        {
                            if (itemActor.isFound)
                                totalResourcePointCount++;
                        }
                    }

            return totalResourcePointCount;
        }

        /// <summary>
        /// Uses fixed per-level config numbers, not world state, across the main scene and
        /// sub-scenes.
        /// </summary>
        private int GetLocationTotalZombieHerdResourcePointCount(string locationId)
        {
            var locationDefine = GameLocationService.GetLocationDefineByLocationId(locationId);
            var totalResourcePointCount = 0;
            totalResourcePointCount += GetLevelZombieResourcePointCount(locationDefine.sceneId);
            foreach (var subScene in locationDefine.subScenes)
                totalResourcePointCount += GetLevelZombieResourcePointCount(subScene);
            return totalResourcePointCount;
        }

        private int GetLevelZombieResourcePointCount(string levelId)
        {
            // Levels missing from the config contribute 0.
            if (_configLookUp.TryGetValue(levelId, out var config))
                return config.zombieHerdResourcePointCount;
            return 0;
        }

        /// <summary>
        /// True when any level of the location, main or sub, has a record marked Reached; a record
        /// that merely exists is not enough.
        /// </summary>
        private bool CheckHaveBeenToLocation(string locationId)
        {
            var locationDefine = GameLocationService.GetLocationDefineByLocationId(locationId);
            var destinationList = new List<string> { locationDefine.sceneId };
            destinationList.AddRange(locationDefine.subScenes);
            foreach (var levelId in destinationList)
                if (GameWorldBase.Instance.levels.TryGetValue(levelId, out var level) && level.Reached)
                    return true;

            return false;
        }

        private bool CheckHaveBeenToScene(string sceneId)
        {
            // A record exists once BindLevelToScene has created it for a Normal level.
            return GameWorldBase.Instance.levels.ContainsKey(sceneId);
        }

        private uint GetLastTravelTimeStamp()
        {
            return GameWorldBase.Instance.lastTravelTimeStamp;
        }

        private void SetLastTravelTimeStamp(uint value)
        {
            GameWorldBase.Instance.lastTravelTimeStamp = value;
        }

        /// <summary>
        /// 手动添加(非默认)的动态容器
        /// </summary>
        private void DropItem(DynamicDropContainer container, ItemInfo itemInfo, Vector3 pos)
        {
            // The item is added to the saved container as data, to appear when that level is next
            // loaded.
            var item = new ItemActor { Position = pos, itemInfo = itemInfo };
            container.AddActor(item);
        }

        private string BreakOneFacility(string levelId)
        {
            // The indexer throws when the world has no record for levelId.
            var level = GameWorldBase.Instance.levels[levelId];
            return BreakOneFacilityByLevel(level);
        }

        [SerializeField] private string testLocationId;
        private Collider[] _queryResult;
        private string _cachedLevelId;
        private string _cachedLevelIdWithPrefix;

        /// <summary>
        /// 扫描指定半径内有多少活着的敌人
        /// </summary>
        private int ScanAliveEnemiesCount(Vector3 center, float radius)
        {
            var count = 0;
            // The count of colliders is capped by the 16-slot buffer.
            var queryResult = Physics.OverlapSphereNonAlloc(center, radius, _queryResult, enemyLayerMask);
            for (var i = 0; i < queryResult; i++)
                if (_queryResult[i].TryGetComponent(out IEnemyController controller) && !(controller as ILife).Dead &&
                    !(controller is INPC { IsFriendly: true }))
                {
                    // The loop stops at the first living enemy that is not friendly, so the result
                    // is 0 or 1 and works as a presence check.
                    count++;
                    break;
                }

            return count;
        }

        /// <summary>
        /// 随机破坏一个场景中的设施
        /// </summary>
        private string BreakOneFacilityByLevel(Level level)
        {
            // Breaks one random fine, breakable facility that is not a FixableActor and returns
            // its name term, or an empty string when none qualifies. Materials go into the level's
            // drop container only.
            var avaliableFacility = new List<IFacility>();
            DynamicDropContainer dynamicDropContainer = null;
            foreach (var actorKeyValuePair in level.Actors)
            {
                if (actorKeyValuePair.Value is DynamicDropContainer container)
                    dynamicDropContainer = container;

                if (actorKeyValuePair.Value is IFacility facility && !(facility is FixableActor) &&
                    facility.Breakable && facility.Fine)
                    avaliableFacility.Add(facility);
            }

            if (avaliableFacility.Count > 0)
            {
                var item = avaliableFacility[Random.Range(0, avaliableFacility.Count)];
                var materialsWhenBroken = item.ReturnMaterialsWhenBroken;
                item.Break();
                // Assumes every IFacility found here is a GameActor so that its position can be
                // read.
                var currentLevelActorPos = ((GameActor)item).Position;
                if (materialsWhenBroken != null && dynamicDropContainer != null)
                    foreach (var itemInfo in materialsWhenBroken)
                        DropItem(dynamicDropContainer, itemInfo, currentLevelActorPos);
                return item.FacilityNameTerm;
            }

            return string.Empty;
        }

        private static void CostTime(float minutes)
        {
            // Minutes become seconds for PassTime, for example 30 becomes 1800; fractions of a
            // second are truncated by the cast.
            TimeService.PassTime((uint)(minutes * 60));
        }

        private PlayerCharacter[] GetShouldSpawnCharacters(bool levelCheck)
        {
            // Anling is checked before Cody, so the returned array keeps that order when both
            // qualify.
            var list = new List<PlayerCharacter>();
            if (CheckShouldSpawnCharacter(MemberType.Anling, levelCheck))
                list.Add(GameWorldBase.Instance.anling);

            if (CheckShouldSpawnCharacter(MemberType.Cody, levelCheck))
                list.Add(GameWorldBase.Instance.cody);

            return list.ToArray();
        }

        public static PlayerCharacter[] GetTravelCharacters()
        {
            // Collects the members who follow a level change. A member is skipped when it is
            // neither recorded in the current level nor has a live character object. Anling is
            // left out when sick. Cody is left out when staying home, sick or away.
            var need = new List<PlayerCharacter>();
            var currentLevelId = LevelService.GetCurrentLevelId();
            foreach (var memberType in AnlingAndCody)
            {
                PlayerCharacter mainPlayer = memberType == MemberType.Anling
                    ? GameWorldBase.Instance.anling
                    : GameWorldBase.Instance.cody;

                if (mainPlayer.CurrentLevelId != currentLevelId &&
                    CharacterService.GetByMemberType(mainPlayer.MemberType) == null) continue;

                switch (memberType)
                {
                    case MemberType.Anling:
                        if (AnlingService.IsSickness) break;
                        need.Add(GameWorldBase.Instance.anling);
                        break;
                    case MemberType.Cody:
                        if (CodyService.StayHome || CodyService.IsSickness || CodyService.HasLeave) break;
                        need.Add(GameWorldBase.Instance.cody);
                        break;
                }
            }

            return need.ToArray();
        }

        private bool CheckShouldSpawnCharacter(MemberType memberType)
        {
            return CheckShouldSpawnCharacter(memberType, true);
        }

        private bool CheckShouldSpawnCharacter(MemberType memberType, bool levelCheck)
        {
            // The main player always spawns, regardless of level, sickness or dungeon rules.
            if (memberType == CharacterService.MainPlayerMemberType) return true;

            if (DungeonService.InDungeon)
            {
                PlayerCharacter dungeonMember = memberType == MemberType.Anling
                    ? GameWorldBase.Instance.anling
                    : GameWorldBase.Instance.cody;
                // Inside a dungeon, the other member spawns only if its stored level id contains
                // "("; the levelCheck flag is ignored there.
                if (!dungeonMember.CurrentLevelId.Contains("(")) return false;
            }
            else if (levelCheck)
            {
                PlayerCharacter characterBase = memberType == MemberType.Anling
                    ? GameWorldBase.Instance.anling
                    : GameWorldBase.Instance.cody;

                // Outside dungeons, with the check on, the member must be recorded in this exact
                // level.
                if (GetCurrentLevelId() != characterBase.CurrentLevelId) return false;
            }

            switch (memberType)
            {
                case MemberType.Anling:
                    return AnlingService.IsSickness == false;
                case MemberType.Cody:
                    return CodyService.IsSickness == false;
            }

            // Member types other than Anling and Cody never spawn through this check.
            return false;
        }

        private LevelType GetCurrentLevelType()
        {
            // -1 is not a declared LevelType here, so BindLevelToScene takes neither branch when
            // no LevelInfo is found.
            var result = (LevelType)(-1);
            var levelInfo = GetCurrentLevelInfo();
            if (levelInfo != null) result = levelInfo.LevelType;

            return result;
        }


        /// <summary>
        /// 检查某个场景是否有可采购的作物
        /// </summary>
        private bool CheckPlantResourcesCanHarvest(LocationDefine locationDefine)
        {
            // True as soon as any finished, non-fish plant platform exists in the main scene or
            // any sub-scene; levels without a record are skipped.
            if (GameWorldBase.Instance.levels.TryGetValue(locationDefine.sceneId, out var level))
                foreach (var actor in level.Actors.Values)
                    if (actor is PlantPlatform plantPlatform && plantPlatform.Finished &&
                        plantPlatform.PlantId != "Plant_Fish_T01")
                        return true;

            foreach (var subScene in locationDefine.subScenes)
                if (GameWorldBase.Instance.levels.TryGetValue(subScene, out var subLevel))
                    foreach (var actor in subLevel.Actors.Values)
                        if (actor is PlantPlatform plantPlatform && plantPlatform.Finished &&
                            plantPlatform.PlantId != "Plant_Fish_T01")
                            return true;
            return false;
        }

        /// <summary>
        /// 计算指定场景的指定类型资源数量
        /// </summary>
        private int CalculateLevelResourcesCount(ResourceType resourceType, Level level)
        {
            // Counts one type of resource in one level. Most types count actors with stock left,
            // such as water above 0 or hp above 0. Book-tag types count matching items, and Other
            // also adds broken-car endurance.
            var result = 0;
            switch (resourceType)
            {
                case ResourceType.Water:
                    foreach (var actor in level.Actors.Values)
                        if (actor is WaterSource waterSource && waterSource.waterCount > 0)
                            result++;
                    break;
                case ResourceType.Tree:
                    foreach (var actor in level.Actors.Values)
                        if (actor is Tree tree && tree.hp > 0)
                            result++;
                    break;
                case ResourceType.Plant:
                    foreach (var actor in level.Actors.Values)
                        if (actor is PlantPlatform plantPlatform && plantPlatform.Planted &&
                            plantPlatform.PlantId != "Plant_Fish_T01")
                            result++;
                    break;
                case ResourceType.Mushroom:
                    foreach (var actor in level.Actors.Values)
                        if (actor is GatherObject gatherObject)
                            if (gatherObject.gatherItemId == "Item_Material_Mushroom_Raw_T01" ||
                                gatherObject.gatherItemId == "Item_Material_WildGreens_Raw_T01" ||
                                gatherObject.gatherItemId == "Item_Material_Herb_T01")
                                if (gatherObject.IsMature)
                                    result++;
                    break;
                case ResourceType.Ore:
                    foreach (var actor in level.Actors.Values)
                        if (actor is OreActor ore && ore.hp > 0)
                            result++;
                    break;
                case ResourceType.Fish:
                    foreach (var actor in level.Actors.Values)
                        switch (actor)
                        {
                            case FishingSpot fishingSpot:
                                if (fishingSpot.available)
                                    result++;
                                break;
                            case PlantPlatform plantPlatform:
                                // Fish counts both available fishing spots and finished fish plant
                                // platforms.
                                if (plantPlatform.Finished && plantPlatform.PlantId == "Plant_Fish_T01")
                                    result++;
                                break;
                        }

                    break;
                case ResourceType.Meat:
                    foreach (var actor in level.Actors.Values)
                        if (actor is Nest nest && nest.count > 0)
                            result++;
                    break;
                case ResourceType.Food:
                    // These count item entries, not quantities, so a stack of five counts once.
                    result += GetItemCountByBookTag(level, SurvivalBookItemType.food);
                    break;
                case ResourceType.Medicine:
                    result += GetItemCountByBookTag(level, SurvivalBookItemType.medicine);
                    break;
                case ResourceType.Tool:
                    result += GetItemCountByBookTag(level, SurvivalBookItemType.tool);
                    break;
                case ResourceType.Weapon:
                    result += GetItemCountByBookTag(level, SurvivalBookItemType.weapon);
                    break;
                case ResourceType.Other:
                    result += GetItemCountByBookTag(level, SurvivalBookItemType.misc);

                    //以下内容针对场景内存在的一些耐久类资源
                    foreach (var actor in level.Actors.Values)
                        if (actor is BrokenCar brokenCar && brokenCar.Endurance > 0)
                            result += (int)brokenCar.Endurance;
                    break;
            }

            return result;
        }

        private int GetItemCountByBookTag(Level level, SurvivalBookItemType tagType)
        {
            // Counts lazily by enumerating the generator below once.
            return GetAllItemOfLevel(level.Actors.Values, tagType).Count();
        }

        private IEnumerable<ItemInfo> GetAllItemOfLevel(IEnumerable<IActor> actors, SurvivalBookItemType tag)
        {
            foreach (var actorKeyValuePair in actors)
            {
                if (actorKeyValuePair is ItemActor item)
                {
                    // A loose item must be included in resource info, have an id and a count above
                    // 0, and carry the tag. Items inside storage only need the tag.
                    if (item.IncludedInResourceInfo &&
                        !string.IsNullOrEmpty(item.itemInfo.itemId) &&
                        item.itemInfo.count > 0 &&
                        ItemService.CheckBookTag(item.itemInfo.itemId, tag))
                        yield return item.itemInfo;
                }
                else if (actorKeyValuePair is StorageSpot storageSpot && storageSpot.IncludedInResourceInfo)
                {
                    foreach (var statusItem in storageSpot.savedItems)
                        if (ItemService.CheckBookTag(statusItem.itemId, tag))
                            yield return statusItem;
                }
            }
        }

        /// <summary>
        /// Returns one entry per resource type, with its presence and red-point flag summed over
        /// the location's main scene and sub-scenes. For every type except Plant, this also writes
        /// the mark and the presence state back into the world's location record, so each call
        /// changes saved state.
        /// </summary>
        public IEnumerable<ResourceStatisticsInfo> CalculateLocationResourceStatisticsInfos(
            string locationId)
        {
            var locationDefine = GameLocationService.GetLocationDefineByLocationId(locationId);
            var result = new List<ResourceStatisticsInfo>();

            foreach (var resourceType in _resourceTypes)
            {
                var resourcesCount = 0;

                if (GameWorldBase.Instance.levels.TryGetValue(locationDefine.sceneId, out var level))
                    resourcesCount += CalculateLevelResourcesCount(resourceType, level);

                foreach (var subScene in locationDefine.subScenes)
                    if (GameWorldBase.Instance.levels.TryGetValue(subScene, out var subLevel))
                        resourcesCount += CalculateLevelResourcesCount(resourceType, subLevel);

                //以下逻辑梳理了有红点的情况,排序按优先级从高到低
                //1,内部标记为有红点
                //2,当前获得了过去没有的资源
                //3,内部标记没有红点(所有资源都探索过或者云魂说话了)&&再也没有新资源
                //4,从未有过资源
                var currentHaveRedPointMark = false;

                //逻辑1
                if (resourceType == ResourceType.Plant)
                    currentHaveRedPointMark = CheckPlantResourcesCanHarvest(locationDefine);
                else
                {
                    // A mark already stored stays set until something clears it, for example
                    // HandleTravel when leaving the location.
                    if (GameWorldBase.Instance.locations.TryGetValue(locationDefine.locationId, out var markLocation))
                        markLocation.ResourceRedPointMarkDic.TryGetValue(resourceType, out currentHaveRedPointMark);

                    var haveResource = resourcesCount > 0;
                    //逻辑2
                    if (GameWorldBase.Instance.locations.TryGetValue(locationId, out var location) &&
                        !currentHaveRedPointMark)
                    {
                        // A new mark is raised when a type was absent last time and is present
                        // now: last state false and 3 water sources now gives a mark.
                        location.LastResourceStateDic.TryGetValue(resourceType, out var hadResource);
                        if (!hadResource && haveResource) currentHaveRedPointMark = true;
                    }

                    //逻辑4,5
                    RecordRedPointMarkAndResourceState(locationId, resourceType, currentHaveRedPointMark, haveResource);
                }

                result.Add(new ResourceStatisticsInfo
                {
                    ResourceType = resourceType,
                    HaveResource = resourcesCount > 0,
                    WithRedPointMark = currentHaveRedPointMark
                });
            }

            return result;
        }

        private static void RecordRedPointMarkAndResourceState(string locationId, ResourceType resourceType,
            bool currentHaveRedPointMark, bool haveResource)
        {
            // Locations without a world record are not tracked, so they never keep a mark between
            // calls.
            if (GameWorldBase.Instance.locations.TryGetValue(locationId, out var location))
            {
                location.ResourceRedPointMarkDic[resourceType] = currentHaveRedPointMark;
                location.LastResourceStateDic[resourceType] = haveResource;
            }
        }

        private void PrintLevelResourcesState()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("当前关卡资源状态如下:");
            // Goes through the same calculation, so logging also updates the stored marks and
            // resource states.
            var result = CalculateLocationResourceStatisticsInfos(
                GameLocationService.GetLocationIdByLevelId(LevelService.GetCurrentLevelId()));

            foreach (var item in result)
            {
                var resourceStatisticsInfo = item;
                stringBuilder.Append(
                    $"资源类型:{resourceStatisticsInfo.ResourceType.ToString()} 存在资源:{resourceStatisticsInfo.HaveResource} 是否有红点:{resourceStatisticsInfo.WithRedPointMark} \n");
            }

            Debug.Log(stringBuilder.ToString());
        }


        #region Dungeon

        /// <summary>
        /// Runs once a dungeon level has loaded. It removes the dungeon entry at the main player's
        /// map position, records each member's hp for a later revival, queues the dungeon tutorial
        /// once, and triggers the dungeon entry achievements.
        /// </summary>
        private void OnEnterDungeon(IEnumerable<PlayerCharacter> characters)
        {
            PlayerCharacter player;
            if (GameWorldBase.Instance.MainPlayer == MemberType.Anling)
                player = GameWorldBase.Instance.anling;
            else
                player = GameWorldBase.Instance.cody;

            // When the stored id does not parse as a map position, the dungeon list is left
            // unchanged.
            if (MapSystem.TryParseMapPos(player.CurrentLevelId, out var result))
                GameWorldBase.Instance.dungeons.RemoveAll(x => x.mapPos == result);

            // Only the members who entered this time keep an hp record; earlier entries are
            // dropped.
            _enterDungeonHpValueDic.Clear();
            foreach (var playerCharacter in characters)
                switch (playerCharacter.MemberType)
                {
                    case MemberType.Anling:
                        _enterDungeonHpValueDic[MemberType.Anling] = AnlingService.GetAttributeValue("Hp");
                        break;
                    case MemberType.Cody:
                        _enterDungeonHpValueDic[MemberType.Cody] = CodyService.GetAttributeValue("Hp");
                        break;
                }

            if (!GameWorldBase.Instance.Blackboard.GetBool("Tutorial_Dungeon"))
            {
                // The blackboard flag is set in the completion callback, which returns true, so
                // the tutorial shows again only if a run never finishes it.
                var performance = new CustomPerformance(() => { UIService.ShowTutorial("Tutorial_Dungeon"); },
                    () =>
                    {
                        GameWorldBase.Instance.Blackboard.SetBool("Tutorial_Dungeon", true);
                        return true;
                    });
                PerformanceService.AddPerformanceToQueue(performance);
            }

            AchievementService.TriggerAchievement("Ach_Dungeon_01EnterTotality");
            AchievementService.TriggerAchievement("Ach_Dungeon_10EnterTotality");
            AchievementService.TriggerAchievement("Ach_Dungeon_50EnterTotality");
            AchievementService.TriggerAchievement("Ach_Dungeon_100EnterTotality");
        }

        /// <summary>
        /// Recovery after a dungeon trip fails. It charges the travel's time cost, revives dying or
        /// dead members, sends members home, clears the travel, autosaves in story mode and then
        /// loads the home level.
        /// </summary>
        private void HandleTravelDungeonGameOver()
        {
            if (GameWorldBase.Instance.Travel != null)
                CostTime(GameWorldBase.Instance.Travel.timeCostInMinutes);

            //兜底-状态;
            foreach (IWorldCharacter activeCharacter in new[]
                         { GameWorldBase.Instance.Anling, GameWorldBase.Instance.cody })
            {
                var worldCharacter = activeCharacter as PlayerCharacter;

                if (worldCharacter.isDying || worldCharacter.dead)
                {
                    worldCharacter.isDying = false;
                    worldCharacter.dead = false;

                    // A revived member gets the smaller of its recorded entry hp (10 when missing)
                    // and a tenth of the Hp range maximum: entry hp 80 with a maximum of 100 gives
                    // 10.
                    var hpValue = 10f;
                    if (_enterDungeonHpValueDic.TryGetValue(worldCharacter.MemberType, out var dicValue))
                        hpValue = dicValue;
                    var value = Mathf.Min(hpValue, AnlingService.GetAttributeRange("Hp").y * 0.1f);

                    worldCharacter.HpAttribute.CurrentValue = value;
                }

                //兜底-角色没有找到关联Actor,回到家园
                var teleportFlag = true;
                // Cody keeps its stored level when away, staying home or sick; all other members
                // are moved to the home spawn.
                if (worldCharacter is Undying.GameCharacter.Cody cody &&
                    (cody.hasLeave || cody.stayHome || cody.IsSickness))
                    teleportFlag = false;

                if (teleportFlag)
                {
                    worldCharacter.CurrentLevelId = "AnLing_House_L1";
                    worldCharacter.spawnPointId = "SpawnPoint_1";
                }
            }

            // The travel is cleared before the autosave, so the saved world holds no pending
            // travel.
            GameWorldBase.Instance.SetTravel(null);

            var autoSaveDuration = 0f;
            //暂时在这里判断是不是剧情模式,以后也许要移动到其他地方
            if (GameWorldBase.Instance is StoryModeGameWorld)
            {
                SaveService.AutoSave();
                autoSaveDuration = 1;
            }

            LoadingScreenService.EnterLoadingSwitchLevel("AnLing_House_L1", autoSaveDuration);
        }

        #endregion

        #region 测试

        private void TestGetLocationTotalItemCount()
        {
            // Runs the count for testLocationId and discards the result.
            GetLocationTotalResourcePointCount(testLocationId);
        }

        private void TestGetLocationCurrentItemCount()
        {
            // Runs the non-empty count for testLocationId and discards the result.
            GetLocationResourcePointCount(testLocationId);
        }

        #endregion
    }
}
