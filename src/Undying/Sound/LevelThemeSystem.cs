/*
 * Plays the level's FMOD music theme and ambient loop, plus a separate end-game theme, and feeds
 * the theme a progress value and a threat value. OnLoad publishes itself as the static Instance
 * and registers its methods as callbacks in SoundConfig and SoundService. It then waits for the
 * runtime and save data before starting the events whose paths levelThemeConfig maps from "Level_"
 * plus the current level id. Each fixed update keeps progress on the day value or the level's
 * night value, raises or clears threat from chasing enemies and trigger-box areas, and swaps the
 * ambient to rain while the level is raining. When a request names the path already playing, only
 * parameters are updated instead of restarting the sound.
 */
using System;
using System.Threading.Tasks;
using FMODUnity;
using UnityEngine;
using Undying;
using Undying.GameSystem;
using Undying.Service;
using Undying.World;
using System.Collections.Generic;
using FMOD.Studio;

namespace Undying.Sound
{
    [CreateAssetMenu(menuName = "Undying/Systems/LevelThemeSystem")]
    public class LevelThemeSystem : GameSystemBase
    {
        [SerializeField] private LevelThemeConfig levelThemeConfig;
        public static LevelThemeSystem Instance;

        /// <summary>
        /// Path of the running theme event; new requests are compared against it to decide between
        /// updating parameters and restarting.
        /// </summary>
        private string currentThemeEventPath;
        public EventInstance mainThemeEvent;

        [Header("Parameters")]
        private float currentProgress;
        /// <summary>
        /// Day progress kept aside while the night value is applied to the theme, so OnFixedUpdate
        /// can restore it when day returns.
        /// </summary>
        private float saveDayProgress;

        /// <summary>
        /// Index 0 is the progress parameter name and index 1 the threat name.
        /// TriggerChangeParameters indexes this array by casting FMODParameter, so the array order
        /// must follow that enum.
        /// </summary>
        [SerializeField] string[] paras = new string[2] { "Progress", "Threat"};

        bool isDay => !WorldService.IsNight;

        [Header("Day/Night")]
        private const float nightProgress = 2;

        /// <summary>
        /// inDanger is true while the theme's threat parameter is raised. inDangerArea marks that a
        /// trigger box holds it raised whatever the chaser count.
        /// </summary>
        [Header("Threat")]
        private bool inDanger;
        private bool inDangerArea;
        /// <summary>
        /// Reused each fixed update to count the enemies detecting the main player or partner, with
        /// each enemy counted once.
        /// </summary>
        private HashSet<SearchDetect> tempList = new HashSet<SearchDetect>();
        /// <summary>
        /// Group of the threat area last entered. While set, leaving threat also waits for its
        /// isSafeArea check.
        /// </summary>
        private EnemyGroupGenrator currentEnemyGroup;

        [Header("Ambient")]
        public EventInstance mainAmbientEvent;
        private string currentAmbientEventPath;

        private const string RainAmbient_Indoor = "event:/BGM/Ambient/Rain [indoors]";
        private const string RainAmbient_Outdoor = "event:/BGM/Ambient/Rain [outdoors]";

        #region BGM&Ambient
        /// <summary>
        /// Registered as SoundConfig's pause and resume callbacks; both act on theme and ambient
        /// together.
        /// </summary>
        public void PauseEventsImmediate()
        {
            mainAmbientEvent.setPaused(true);
            mainThemeEvent.setPaused(true);
        }

        public void ContinueEventsImmediate()
        {
            mainAmbientEvent.setPaused(false);
            mainThemeEvent.setPaused(false);
        }

        public void RefreshBGMVolume()
        {
            mainThemeEvent.setVolume(SoundConfig.BGMVolume);
        }

        /// <summary>
        /// The ambient loop follows the sound-effect volume, not the BGM volume.
        /// </summary>
        public void RefreshSFXVolume()
        {
            mainAmbientEvent.setVolume(SoundConfig.SoundEffectVolume);
        }

        public void RefreshSFXVolume(float value)
        {
            mainAmbientEvent.setVolume(value);
        }

        public void RefreshBGMVolume(float value)
        {
            mainThemeEvent.setVolume(value);
        }
        #endregion

        protected override async void OnLoad()
        {
            // Instance must be set before ChangeFMODPara or any trigger box runs, since both reach
            // this object through it.
            Instance = this;
            levelThemeConfig.InitDic();

            SoundConfig.refreshSFXVolumeAction = RefreshSFXVolume;
            SoundConfig.pauseBGMAction = PauseEventsImmediate;
            SoundConfig.resumeBGMAction = ContinueEventsImmediate;
            SoundConfig.refreshBGMVolumeAction = RefreshBGMVolume;

            SoundService.GetAnlingStepSoundImpl = GetAnlingStepSound;
            SoundService.GetCodyStepSoundImpl = GetCodyStepSound;
            SoundService.PauseThemeAndAmbientImpl = DropAll;

            SoundService.PlayEndGameThemeImpl = PlayEndGameTheme;
            SoundService.StopEndGameThemeImpl = StopEndGameTheme;
            SoundService.SetEndGameVolumeImpl = SetEndGameVolume;

            SoundService.PauseThemeImpl = PauseTheme;
            SoundService.CheckThemePausedImpl = CheckThemePaused;

            // In this async void method the loop yields and re-checks until the runtime exists and
            // save data is loaded. It returns quietly if play mode ends while waiting.
            while (GameRuntime.Instance == null || !SaveService.SaveLoaded)
            {
                if (!Application.isPlaying) return;
                await Task.Yield();
            }

            string levelId = GetLevelId();
            if (levelId == null) return;
            string path = levelThemeConfig.GetThemeEventPath(levelId);
            float progress = 0;
            // A negative value means the level has no entry, since GetLevelSavedProgess returns -1
            // then; the configured day progress is used and saved instead. Example: a saved 1.5
            // sets progress and saveDayProgress to 1.5. With no entry and a configured day
            // progress of 0.5, both become 0.5.
            if ((saveDayProgress = progress = GetLevelSavedProgess()) < 0)
            {
                float dayProgress = GetLevelDayProgress();
                SaveProgress(dayProgress);
                saveDayProgress = progress = dayProgress;
            }

            if (string.IsNullOrEmpty(path))
            {
                Debug.LogError(levelId + " Has not assign a Theme");
                currentThemeEventPath = null;
                ThemeStop();
            }
            else
            {
                // At night the theme starts on the night value, while saveDayProgress keeps the
                // day value for the switch back.
                if (!isDay)
                {
                    progress = GetLevelNightProgress();
                }

                // When the path matches the running theme, only the parameter is updated, so the
                // music carries on across loads.
                if (currentThemeEventPath == path)
                {
                    mainThemeEvent.setParameterByName(paras[0], progress);
                }
                else
                {
                    currentThemeEventPath = path;
                    ThemeStop();
                    mainThemeEvent = RuntimeManager.CreateInstance(currentThemeEventPath);
                    // The parameter is set before start so playback begins with it already
                    // applied.
                    mainThemeEvent.setParameterByName(paras[0], progress);
                    mainThemeEvent.setVolume(SoundConfig.BGMVolume);
                    mainThemeEvent.start();
                }

                currentProgress = progress;
            }

            string ambientEventPath = levelThemeConfig.GetAmbientEventPath(levelId);
            if (string.IsNullOrEmpty(ambientEventPath))
            {
                Debug.LogWarning(levelId + " Has not assign a Ambient");
                currentAmbientEventPath = null;
                AmbientStop();
            }
            else
            {
                // The same ambient is already playing, and this is the last step, so it simply
                // keeps playing.
                if (currentAmbientEventPath == ambientEventPath) return;
                currentAmbientEventPath = ambientEventPath;
                AmbientStop();
                mainAmbientEvent = RuntimeManager.CreateInstance(currentAmbientEventPath);
                mainAmbientEvent.setVolume(SoundConfig.SoundEffectVolume);
                mainAmbientEvent.start();
            }
        }

        protected override void OnUnload()
        {
            // Theme and ambient are not stopped here. OnApplicationQuit stops them and resets the
            // cached paths and threat state.
            SoundPlayer.RemoveCraftInstance();
            StopEndGameTheme();
        }

        protected override void OnApplicationQuit()
        {
            ThemeStop();
            AmbientStop();
            currentProgress = saveDayProgress = 0;
            currentThemeEventPath = null;
            currentAmbientEventPath = null;
            inDanger = inDangerArea = false;
            currentEnemyGroup = null;
        }

        protected override void OnFixedUpdate()
        {
            if (isDay)
            {
                // During the day the stored day value is put back if night changed it. Example: a
                // day value of 0.5 and a night progress of 2 give 2 at dusk, with 0.5 stashed, and
                // 0.5 again at dawn.
                if (currentProgress != saveDayProgress)
                {
                    currentProgress = saveDayProgress;
                    mainThemeEvent.setParameterByName("Progress", currentProgress);
                }
            }
            else
            {
                float target = GetLevelNightProgress();
                if (currentProgress != target)
                {
                    // Stashes the value in use before switching to the night value. The comparison
                    // limits this to an actual change, so later night steps don't overwrite the
                    // stash with the night value.
                    saveDayProgress = currentProgress;
                    currentProgress = target;
                    mainThemeEvent.setParameterByName("Progress", currentProgress);
                }
            }


            int targetCount = ChasingPlayerCount();

            // Three or more distinct chasers raise threat to 1; inDanger keeps it from being set
            // again on every step.
            if (targetCount >= 3 && !inDanger)
            {
                inDanger = true;
                mainThemeEvent.setParameterByName(paras[1], 1);
            }

            // While a threat area holds the player, threat stays raised whatever the chaser count.
            if (inDanger && !inDangerArea)
            {
                TryExitThreatState(targetCount);
            }

            string levelId = GetLevelId();
            if (string.IsNullOrEmpty(levelId)) return;

            // Rain replaces the level ambient with an indoor or outdoor rain loop and returns
            // early. The level ambient below only comes back once the rain stops.
            if (WeatherService.CheckCurrentLevelIsRaining())
            {
                string targetPath = LevelService.CheckIsInDoorLevel(levelId) ? RainAmbient_Indoor : RainAmbient_Outdoor;
                if (currentAmbientEventPath != targetPath)
                {
                    currentAmbientEventPath = targetPath;
                    AmbientStop();
                    mainAmbientEvent = RuntimeManager.CreateInstance(currentAmbientEventPath);
                    mainAmbientEvent.setVolume(SoundConfig.SoundEffectVolume);
                    mainAmbientEvent.start();
                }

                return;
            }

            //回切环境音
            string ambientEventPath = levelThemeConfig.GetAmbientEventPath(levelId);
            // With no ambient configured for the level, the loop is stopped and the path cleared.
            if (string.IsNullOrEmpty(ambientEventPath))
            {
                currentAmbientEventPath = null;
                AmbientStop();
                return;
            }

            if (currentAmbientEventPath != ambientEventPath)
            {
                currentAmbientEventPath = ambientEventPath;
                AmbientStop();
                mainAmbientEvent = RuntimeManager.CreateInstance(currentAmbientEventPath);
                mainAmbientEvent.setVolume(SoundConfig.SoundEffectVolume);
                mainAmbientEvent.start();
            }
        }

        public void ChangeTheme(string targetId)
        {
            // A non-empty targetId is used directly as the theme event path and starts at progress
            // 0. An empty one falls back to the current level's theme with its saved progress. The
            // local named levelId holds an event path in both cases.
            bool isSpecialChange = !string.IsNullOrEmpty(targetId);
            string levelId = isSpecialChange ? targetId : levelThemeConfig.GetThemeEventPath(GetLevelId());
            float progress = isSpecialChange ? 0 : GetLevelSavedProgess();

            if (string.IsNullOrEmpty(levelId))
            {
                currentThemeEventPath = null;
                ThemeStop();
                return;
            }

            if (currentThemeEventPath == levelId)
            {
                mainThemeEvent.setParameterByName(paras[0], progress);
            }
            else
            {
                currentThemeEventPath = levelId;
                ThemeStop();
                mainThemeEvent = RuntimeManager.CreateInstance(currentThemeEventPath);
                
                mainThemeEvent.setParameterByName(paras[0], progress);
                mainThemeEvent.setVolume(SoundConfig.BGMVolume);
                mainThemeEvent.start();
            }
        }

        public void ChangeAmbient(string ambientId)
        {
            // An empty ambientId falls back to the level's configured ambient; if that is empty
            // too, the ambient is stopped below.
            if (string.IsNullOrEmpty(ambientId))
            {
                ambientId = levelThemeConfig.GetAmbientEventPath(GetLevelId());
            }

            if (string.IsNullOrEmpty(ambientId))
            {
                currentAmbientEventPath = null;
                AmbientStop();
                return;
            }

            if (currentAmbientEventPath == ambientId)
            {
                // The same ambient is already playing, so its parameter named by paras[0] is reset
                // to 0 instead of restarting the event.
                mainAmbientEvent.setParameterByName(paras[0], 0);

            }
            else
            {
                currentAmbientEventPath = ambientId;
                AmbientStop();
                mainAmbientEvent = RuntimeManager.CreateInstance(currentAmbientEventPath);
                mainAmbientEvent.setVolume(SoundConfig.SoundEffectVolume);
                mainAmbientEvent.start();
            }
        }

        public static void ChangeFMODPara(FMODParameter paraName, float toPara, bool save = false)
        {
            // Relies on Instance having been set by OnLoad.
            Instance.TriggerChangeParameters(paraName, toPara, save);
        }

        public void TriggerChangeParameters(FMODParameter paraName, float toPara, bool save = false)
        {
            string name = paras[(int)paraName];

            switch (paraName)
            {
                case FMODParameter.Progress:
                    // At night only the stored day value changes and the theme keeps its night
                    // value; the new value reaches the theme at dawn through OnFixedUpdate. With
                    // save set, it is also written to the level data.
                    if (isDay)
                    {
                        currentProgress = saveDayProgress = toPara;
                        mainThemeEvent.setParameterByName(name, toPara);
                    }
                    else
                    {
                        saveDayProgress = toPara;
                    }

                    if (save) SaveProgress(toPara);
                    break;
                case FMODParameter.Threat:
                    // Writes threat straight to the event without touching inDanger or
                    // inDangerArea, which drive the fixed update's threat logic.
                    mainThemeEvent.setParameterByName(name, toPara);
                    break;
            }
        }

        public float GetParameter(string paraName)
        {
            // Reads from the theme event, not from the ambient event.
            mainThemeEvent.getParameterByName(paraName, out float value);
            return value;
        }

        public void EnterThreatArea(EnemyGroupGenrator groupGen)
        {
            currentEnemyGroup = groupGen;

            // Entering an area raises threat at once. Threat stays up until ExitThreatArea clears
            // the area flag and the exit check in OnFixedUpdate passes.
            inDanger = true;
            inDangerArea = true;

            mainThemeEvent.setParameterByName(paras[1], 1);
        }

        public void ExitThreatArea()
        {
            // Only clears the area flag. The threat music stays until a fixed update finds fewer
            // than three chasers and the group, if any, reports isSafeArea.
            inDangerArea = false;
        }

        private void ExitThreatState()
        {
            inDanger = false;
            currentEnemyGroup = null;

            mainThemeEvent.setParameterByName(paras[1], 0);
        }

        private void TryExitThreatState(int count)
        {
            // Three or more chasers keep threat on. With no group recorded, fewer chasers end
            // threat at once; for example, two chasers and no group set the parameter to 0.
            if (count >= 3) return;

            if (currentEnemyGroup != null)
            {
                if (currentEnemyGroup.isSafeArea())
                {
                    ExitThreatState();
                }
            }
            else
            {
                ExitThreatState();
            }
        }

        //追击主角和伙伴的敌人数量
        private int ChasingPlayerCount()
        {
            tempList.Clear();
            IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
            // With no main player the count is zero. The partner's list is still read when the
            // main player is not a provider.
            if (mainPlayer == null) return 0;

            //避免主角和伙伴同时被追击时重复统计
            if (mainPlayer is ISearchTargetUserProvider target)
            {
                foreach (var search in target.GetSearchTargetUser().GetDetectingMeList())
                {
                    tempList.Add(search);
                }
            }

            if (CharacterService.GetPartnerPlayer() is ISearchTargetUserProvider player)
            {
                foreach (var search in player.GetSearchTargetUser().GetDetectingMeList())
                {
                    if(!tempList.Contains(search))tempList.Add(search);
                }
            }

            return tempList.Count;
        }

        public void SaveProgress(float targetProgress)
        {
            // Keyed by GetLevelId, so the value lives on the current level's Level entry; nothing
            // is stored when that entry is absent.
            if (GameWorldBase.Instance.levels.TryGetValue(GetLevelId(), out Level lv))
            {
                lv.levelThemeProgress = targetProgress;
            }
        }

        public float GetLevelSavedProgess()
        {
            if (GameWorldBase.Instance.levels.TryGetValue(GetLevelId(), out Level lv))
            {
                return lv.levelThemeProgress;
            }

            // -1 marks a level with no entry, and OnLoad treats any negative result as no saved
            // progress.
            return -1;
        }

        public float GetLevelNightProgress()
        {
            return levelThemeConfig.GetLevelNightProgress(GetLevelId());
        }

        public float GetLevelDayProgress()
        {
            return levelThemeConfig.GetLevelDayProgress(GetLevelId());
        }

        public string GetLevelId()
        {
            string levelId = LevelService.GetCurrentLevelId();
            if (levelId == null) return null;
            // Config lookups and level data use this prefix, so the level id "3" becomes
            // "Level_3".
            levelId = "Level_" + levelId;
            return levelId;
        }

        public void Clear()
        {
            // Only the theme path is reset, so the next theme request restarts the event; the
            // ambient path is kept.
            currentThemeEventPath = null;
            ThemeStop();
            AmbientStop();
        }

        private void ThemeStop()
        {
            // Stop lets the event fade out, release lets FMOD free it once stopped, and
            // clearHandle drops the reference so later calls on this field no longer reach the old
            // instance.
            mainThemeEvent.stop(STOP_MODE.ALLOWFADEOUT);
            mainThemeEvent.release();
            mainThemeEvent.clearHandle();
        }

        private void AmbientStop()
        {
            mainAmbientEvent.stop(STOP_MODE.ALLOWFADEOUT);

            mainAmbientEvent.release();
            mainAmbientEvent.clearHandle();
        }

        private void Log(string t)
        {
            Debug.Log(t);
        }

        private void DropAll()
        {
            // Registered as SoundService's PauseThemeAndAmbientImpl. It stops and releases the
            // theme, the ambient and all SoundPlayer instances rather than pausing them.
            Clear();
            SoundPlayer.RemoveAllInstance();
        }

        public string GetAnlingStepSound()
        {
            string levelId = GetLevelId();
            string path = levelThemeConfig.GetGroundTypeAnling(levelId);
            if (!string.IsNullOrEmpty(path)) return path;
            // Levels without a configured ground type fall back to the city footstep event.
            return "event:/SFXV2/Environment/FootStep/FootStep_City";
        }

        public string GetCodyStepSound()
        {
            string levelId = GetLevelId();
            string path = levelThemeConfig.GetGroundTypeCody(levelId);
            if (!string.IsNullOrEmpty(path)) return path;
            return "event:/SFXV2/Environment/FootStep/FootStep_City";
        }

        #region EndGame
        [SerializeField]
        private string endGameEventPath;
        FMOD.Studio.EventInstance endGameEvent;

        public void PlayEndGameTheme()
        {
            // Each call creates a new instance, placed at the world origin and played at BGM
            // volume.
            endGameEvent = RuntimeManager.CreateInstance(endGameEventPath);
            endGameEvent.set3DAttributes(RuntimeUtils.To3DAttributes(Vector3.zero));
            endGameEvent.setVolume(SoundConfig.BGMVolume);
            endGameEvent.start();
        }

        public void SetEndGameVolume(float value)
        {
            endGameEvent.setVolume(value);
        }

        public void StopEndGameTheme()
        {
            endGameEvent.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            endGameEvent.release();
            endGameEvent.clearHandle();
        }
        #endregion

        public void PauseTheme(bool pause)
        {
            // Pausing only acts on a theme that is playing, and resuming only on one that is
            // paused.
            if (pause)
            {
                mainThemeEvent.getPlaybackState(out PLAYBACK_STATE state);
                if (state == PLAYBACK_STATE.PLAYING)
                {
                    mainThemeEvent.setPaused(true);
                }
            }
            else
            {
                mainThemeEvent.getPaused(out bool paused);

                if (paused)
                {
                    mainThemeEvent.setPaused(false);
                }
            }

        }

        public bool CheckThemePaused()
        {
            mainThemeEvent.getPaused(out bool paused);
            return paused;
        }

        public void SetPara_CircusTent(float toPara)
        {
            // These setters write fixed-name parameters straight to the theme event.
            mainThemeEvent.setParameterByName("Circus Tent", toPara);
        }

        public void SetPara_Human(float human)
        {
            mainThemeEvent.setParameterByName("Human", human);
        }

        public void SetPara_Zombie(float zombie)
        {
            mainThemeEvent.setParameterByName("Zombie", zombie);
        }
    }
}
