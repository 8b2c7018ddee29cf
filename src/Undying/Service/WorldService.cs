/*
 * Offers world and level queries as static members backed by delegate fields, such as time of day,
 * rain, movie mode, resource counts and visited places. Callers must assign the Impl fields first,
 * because each wrapper invokes its delegate directly. Among the delegate-backed members, only
 * IsNight and CurrentTime handle an unassigned delegate, returning false and 0. The class also
 * turns resource ratios into translated map descriptions, groups the current world's actors by
 * level and type, and forwards plot checks to the world instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Undying.GameSystem;
using Undying.World;

namespace Undying.Service
{
    /// <summary>
    /// The Preserve attributes keep this type and the marked properties through managed code
    /// stripping, even without direct references to them.
    /// </summary>
    [UnityEngine.Scripting.Preserve]
    public class WorldService : MonoBehaviour
    {
        [UnityEngine.Scripting.PreserveAttribute]
        public static bool IsNight
        {
            get { return GetIsNightImpl == null ? false : GetIsNightImpl.Invoke(); }
        }

        /// <summary>
        /// The boxed variants return one of two shared boxed objects, so reading them does not box
        /// a new bool each time.
        /// </summary>
        public static object IsNight_Box => IsNight ? TrueBox : FalseBox;
        public static object TrueBox = true;
        public static object FalseBox = false;

        [UnityEngine.Scripting.PreserveAttribute]
        public static bool IsRaining => WeatherService.CheckCurrentLevelIsRaining();

        public static object IsRaining_Box => IsRaining ? TrueBox : FalseBox;

        /// <summary>
        /// Returns 0 when no implementation is assigned.
        /// </summary>
        [UnityEngine.Scripting.PreserveAttribute]
        public static int CurrentTime => GetCurrentTimeImpl?.Invoke() ?? 0;

        [UnityEngine.Scripting.PreserveAttribute]
        public static bool IsMovieMode => CheckIsMovieModeImpl.Invoke();

        /// <summary>
        /// Reading and writing use separate delegates, and both must be assigned.
        /// </summary>
        public static uint LastTravelTimeStamp
        {
            get => GetLastTravelTimeStampImpl.Invoke();
            set => SetLastTravelTimeStampImpl.Invoke(value);
        }

        public static float RemainPower => GetHomeRemainPowerImpl.Invoke();

        public static System.Func<int> GetCurrentTimeImpl;
        public static System.Func<float> GetHomeRemainPowerImpl;
        public static System.Func<bool> CheckIsMovieModeImpl;
        public static System.Func<string, int> GetLocationResourcePointCountImpl;
        public static System.Func<string, int> GetLocationTotalResourcePointCountImpl;
        public static System.Func<string, int> GetLevelNonEmptyResourcePointCountImpl;
        public static System.Func<string, int> GetLevelTotalResourcePointCountImpl;
        public static System.Func<string, bool> CheckHaveBeenToLocationImpl;
        public static System.Func<string, bool> CheckHaveBeenToSceneImpl;
        public static System.Func<bool> GetIsNightImpl;
        public static System.Func<uint> GetLastTravelTimeStampImpl;
        public static System.Action<uint> SetLastTravelTimeStampImpl;
        public static System.Func<Undying.MemberType> GetMainPlayerTypeImpl;

        public static System.Func<GameModeType, Undying.World.WorldSetting, GameWorldBase, GameWorldBase>
            CreateNewWorldImpl;
        public static System.Func<string, bool> CheckHeaterOnImpl;

        public static int GetLocationItemCount(string locationId) =>
            GetLocationResourcePointCountImpl.Invoke(locationId);

        public static int GetLocationTotalItemCount(string locationId) =>
            GetLocationTotalResourcePointCountImpl.Invoke(locationId);

        public static int GetLevelNonEmptyResourcePointCount(string levelId) =>
            GetLevelNonEmptyResourcePointCountImpl.Invoke(levelId);

        public static int GetLevelTotalResourcePointCount(string levelId) =>
            GetLevelTotalResourcePointCountImpl.Invoke(levelId);

        /// <summary>
        /// The fraction of resource points still present, clamped to 0..1; for example, 3 of 12
        /// gives 0.25.
        /// </summary>
        public static float GetLocationResourceRatio(string locationId)
        {
            var count = GetLocationItemCount(locationId);
            var totalCount = GetLocationTotalItemCount(locationId);
            return Mathf.Clamp01((float) count / totalCount);
        }

        private const string Key_AllToExplore = "UI/Map/AllToExploreDescrip";
        private const string Key_ManyToExplore = "UI/Map/ManyToExploreDescrip";
        private const string Key_SomeToExplore = "UI/Map/SomeToExploreDescrip";
        private const string Key_FewToExplore = "UI/Map/FewToExploreDescrip";
        private const string Key_NoneToExplore = "UI/Map/NoneToExploreDescrip";

        /// <summary>
        /// The checks run in this order: about 1 means all, above 0.7 many, above 0.3 some, about 0
        /// none, and anything else few. For example, 0.25 gives few and exactly 0.7 gives some.
        /// </summary>
        public static string GetLocationResourceDes(float ratio)
        {
            if (Mathf.Approximately(ratio, 1f))
                return LanguageService.GetTranslation(Key_AllToExplore);
            if (ratio > 0.7f)
                return LanguageService.GetTranslation(Key_ManyToExplore);
            if (ratio > 0.3f)
                return LanguageService.GetTranslation(Key_SomeToExplore);
            if (Mathf.Approximately(ratio, 0f))
                return LanguageService.GetTranslation(Key_NoneToExplore);
            return LanguageService.GetTranslation(Key_FewToExplore);
        }

        public static bool CheckHaveBeenToLocation(string locationId) => CheckHaveBeenToLocationImpl.Invoke(locationId);
        public static bool CheckHaveBeenToScene(string sceneId) => CheckHaveBeenToSceneImpl.Invoke(sceneId);


        public static bool CheckIsMovieMode()
        {
            return IsMovieMode;
        }

        public static Undying.MemberType GetMainPlayerType()
        {
            return GetMainPlayerTypeImpl.Invoke();
        }

        /// <summary>
        /// worldToInherit defaults to null and is passed to the implementation as it is.
        /// </summary>
        public static GameWorldBase CreateNewWorld(GameModeType gameMode, WorldSetting worldSetting,
            GameWorldBase worldToInherit = null)
        {
            return CreateNewWorldImpl.Invoke(gameMode, worldSetting, worldToInherit);
        }

        /// <summary>
        /// The getter runs on every access, and GetCurrentWorldImpl must be assigned first.
        /// </summary>
        public static IWorld CurrentWorld => GetCurrentWorldImpl.Invoke();
        public static System.Func<Undying.World.IWorld> GetCurrentWorldImpl;

        public static bool CheckHeaterOn(string levelId)
        {
            return CheckHeaterOnImpl.Invoke(levelId);
        }

        /// <summary>
        /// Clears the dictionary, then maps each level of the current world to the actors that are
        /// assignable to T. A level with no matching actor gets no entry; for example, a level with
        /// two matching actors and one other maps to a list of those two.
        /// </summary>
        public static void GatherActors<T>(Dictionary<Undying.World.Level, List<T>> dictionary)
        {
            dictionary.Clear();
            foreach (var (_, level) in GameWorldBase.Instance.levels)
            {
                dictionary.TryGetValue(level, out var list);
                list?.Clear();
                foreach (var (_, actor) in level.Actors)
                {
                    if (actor is T ret)
                    {
                        if (list == null)
                        {
                            list = new List<T>();
                            dictionary.Add(level, list);
                        }
                        list.Add(ret);
                    }
                }
            }
        }
        
        /// <summary>
        /// Forwards to the current world instance, which must exist.
        /// </summary>
        public static bool CheckPlotHasTaken(string id)
        {
            return GameWorldBase.Instance.CheckPlotHasTaken(id);
        }
    }
}
