/*
 * Gives the rest of the game one static entry point for level queries and level changes. Most
 * members forward to public delegate fields that another part of the program must assign before
 * use. Wrappers that call their delegate directly throw NullReferenceException if it was never
 * set, while CheckInDream falls back to false. The remaining members do their own work: they read
 * Unity's loaded scenes and hierarchy, compare level ids with fixed names, keep an Addressables
 * scene-load handle alive inside its scene, and start a level switch through the loading screen.
 */
using System;
using System.Text;
using FMODUnity;
using UnityEngine;
using DG.Tweening;
using Undying.Constants;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace Undying.Service
{
    public static class LevelService
    {

        #region Fields
        /// <summary>
        /// Delegate slots filled in by the code that actually performs each operation; the wrapper
        /// methods below only forward to them.
        /// </summary>
        public static Action<string, string, string, uint> GoToLevelFromWorldMapImpl;
        public static Action<string, string, string, string> GotoLevelFromSameLocationImpl;
        public static Action<string, string, string> GoToDreamImpl;
        public static Action<string, DungeonEventBase> GotoDungeonImpl;
        public static Func<string> GetCurrentLevelIdImpl;
        public static Func<string, bool> CheckIsInDoorLevelImpl;
        public static Func<string, string> BreakOneFacilityImpl;
        public static Func<bool> CheckInDreamImpl;
        public static Func<Vector3, float, int> ScanAliveEnemiesCountImpl;
        public static Action HandleTravelDungeonGameOverImpl;
        public static Func<LevelType> GetCurrentLevelTypeImpl;
        public static Func<bool> CheckCanChangeLevelImpl;
        public static Func<string, bool> CheckLevelShouldDoHerdRefreshImpl;
        public static Func<string, bool> CheckLocationJustHasZombieHerdFromSaveImpl;
        public static Func<string, uint> GetLevelHerdOverTimeImpl;
        #endregion
        /// <summary>
        /// Uses Unity's object-to-bool conversion, so this is false when there is no level instance
        /// or it has been destroyed, and IsInDoor is read only after that check passes.
        /// </summary>
        public static bool CurrentLevelIsInDoorLevel =>
            LevelBase.Instance && LevelBase.Instance.IsInDoor;
        /// <summary>
        /// Same value as CurrentLevelIsInDoorLevel, passed through Wrap so it can be returned as an
        /// object.
        /// </summary>
        public static object CurrentLevelIsInDoorLevel_Box => CurrentLevelIsInDoorLevel.Wrap();

        public const string Level_AnlingHouseL1 = "AnLing_House_L1";

        public const string Level_BeachRoom03 = "Beach_Motel_Room_03";

        /// <summary>
        /// False whenever no Preloader instance exists.
        /// </summary>
        public static bool IsLoading => Preloader.Instance != null && Preloader.Instance.Loading;

        public static void GoToLevelFromWorldMap(string fromLevelId, string fromSpawnPointId, string toLLevelId,
            uint timeCostInMinutes = 0)
        {
            GoToLevelFromWorldMapImpl.Invoke(fromLevelId, fromSpawnPointId, toLLevelId, timeCostInMinutes);
        }

        public static void GotoLevelFromSameLocation(string fromLevelId, string fromSpawnPointId, string toLevelId,
            string toSpawnPointId)
        {
            GotoLevelFromSameLocationImpl.Invoke(fromLevelId, fromSpawnPointId, toLevelId, toSpawnPointId);
        }

        public static void GoToDream(string fromLevelId, string spawnPoint, string dreamId)
        {
            GoToDreamImpl.Invoke(fromLevelId, spawnPoint, dreamId);
        }

        public static void GotoDungeon(string dungeonId, DungeonEventBase dungeonEvent)
        {
            GotoDungeonImpl.Invoke(dungeonId, dungeonEvent);
        }



        /// <summary>
        /// Preserve keeps Unity's code stripping from removing this method even when no compiled
        /// code calls it directly.
        /// </summary>
        [UnityEngine.Scripting.Preserve]
        public static void SwitchToLevel(string toLevelId)
        {
            // Replace removes every "Level_" in the id, so "Level_Beach_Motel" becomes
            // "Beach_Motel"; the event and the loading screen both receive the id without that
            // prefix.
            toLevelId = toLevelId.Replace("Level_", string.Empty);
            // The partner player, if there is one, is told before the scene event fires and before
            // the loading screen starts the switch.
            CharacterService.GetPartnerPlayer()?.PreChangeLevel();
            EventService.Trigger("Change_Scene_Pre", toLevelId);
            LoadingScreenService.EnterLoadingSwitchLevel(toLevelId);
        }

        public static string GetCurrentLevelId()
        {
            return GetCurrentLevelIdImpl.Invoke();
        }

        public static Scene? GetLevelScene()
        {
            // Returns the first loaded scene, in SceneManager order, whose name begins with
            // "Level_" or "level_". Returns null when none matches, including names with any other
            // capitalisation of the prefix.
            int numScenes = SceneManager.sceneCount;
            for (int i = 0; i < numScenes; i++)
            {
                var scene = SceneManager.GetSceneAt(i);
                if (scene.name.StartsWith("Level_") || scene.name.StartsWith("level_"))
                    return scene;
            }

            return null;
        }

        public static GameObject FindSceneRootNode(Scene scene, string name)
        {
            // Searches root objects only, and names must match exactly; the first match wins, and
            // null means none was found.
            var rootArr = scene.GetRootGameObjects();
            foreach (var x in rootArr)
            {
                if (x.name == name)
                    return x;
            }

            return null;
        }

        public static bool CheckInHome()
        {
            return CheckIsHomeLevel(GetCurrentLevelId());
        }

        public static bool CheckIsHomeLevel(string levelId)
        {
            // Two level ids count as home: Level_AnlingHouseL1 and "AnLing_House_L2".
            return levelId == Level_AnlingHouseL1 || levelId == "AnLing_House_L2";
        }

        public static bool CheckInBeachHome()
        {
            return GetCurrentLevelId() == Level_BeachRoom03;
        }

        public static bool CheckInDream()
        {
            // With no implementation assigned, being in a dream is reported as false instead of
            // throwing.
            if (CheckInDreamImpl == null)
            {
                return false;
            }
            return CheckInDreamImpl.Invoke();
        }

        public static bool CheckCanChangeLevel()
        {
            return CheckCanChangeLevelImpl();
        }

        public static string GetGameObjectLevelPath(GameObject go)
        {
            // Builds the path from the object up to the root, inserting each parent's name at the
            // front; for Gun under Hand under Player the result is "/Player/Hand/Gun".
            var parent = go.transform;
            var path = new StringBuilder();
            path.Insert(0,'/' + parent.name);
            for (; parent != null && parent.parent != null; parent = parent.parent)
            {
                path.Insert(0, '/' + parent.parent.name);
            }

            return path.ToString();
        }

        public static string RandomBreakOneFacility(string levelId)
        {
            return BreakOneFacilityImpl(levelId);
        }

        public static int ScanAliveEnemiesCount(Vector3 center, float radius)
        {
            return ScanAliveEnemiesCountImpl.Invoke(center, radius);
        }

        /// <summary>
        /// Reads handle.Result, so the load must already have completed. Moving the holder object
        /// into the loaded scene ties its lifetime to that scene, so it is destroyed when the scene
        /// unloads.
        /// </summary>
        public static void StoreSceneLoadHandleInScene(AsyncOperationHandle<SceneInstance> handle)
        {
            GameObject go = new GameObject("SceneLoadHandleReference");
            go.AddComponent<SceneLoadHandleReference>().SetHandle(handle);
            UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(go, handle.Result.Scene);
        }


        public static Scene? FindLevelScene()
        {
            // Same search as GetLevelScene: the first loaded scene with a "Level_" or "level_"
            // prefix, or null.
            int numScenes = SceneManager.sceneCount;
            for (int i = 0; i < numScenes; i++)
            {
                var scene = SceneManager.GetSceneAt(i);
                if (scene.name.StartsWith("Level_") || scene.name.StartsWith("level_"))
                    return scene;
            }

            return null;
        }

        public static GameObject FindRootNode(Scene scene, string name)
        {
            // Same rule as FindSceneRootNode: an exact name match among root objects only, the
            // first match wins, and null if absent.
            var rootArr = scene.GetRootGameObjects();
            foreach (var x in rootArr)
            {
                if (x.name == name)
                    return x;
            }

            return null;
        }

        public static void HandleTravelDungeonGameOver()
        {
            HandleTravelDungeonGameOverImpl();
        }

        public static bool CheckIsInDoorLevel(string levelId)
        {
            return CheckIsInDoorLevelImpl(levelId);
        }

        /// <summary>
        /// Calls the delegate on every read, so it throws if GetCurrentLevelTypeImpl is unassigned.
        /// </summary>
        public static LevelType CurrentLevelType => GetCurrentLevelTypeImpl();

        public static bool CheckLevelShouldDoHerdRefresh(string levelId)
        {
            return CheckLevelShouldDoHerdRefreshImpl(levelId);
        }

        public static uint GetLevelHerdOverTime(string levelId)
        {
            return GetLevelHerdOverTimeImpl(levelId);
        }
    }
}
