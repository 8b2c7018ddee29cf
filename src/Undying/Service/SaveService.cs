/*
 * Static front for saving and loading: world saves, the shared public save, save-package listing
 * and parsing, and binding actors to a level. Almost every member forwards to a delegate assigned
 * elsewhere; those called with ?. do nothing while unset, and the others throw. AutoSave has logic
 * of its own: it picks the save slot from the current game mode, then writes the public save.
 * isNeedToPlayAutoSaveAnim is the one piece of state the class keeps itself.
 */
using System;
using UnityEngine;
using Undying;
using Undying.Constants;
using Undying.Save;
using Undying.World;
using UnityEngine.SceneManagement;

namespace Undying.Service
{
    public static class SaveService
    {
        #region Fields
        public static Action ClearMemorySaveImpl;
        public static Action ClearPersistentSaveImpl;
        public static Action<string> SaveCurrentWorldImpl;
        public static Action<IWorld, string> SaveWorldImpl;
        public static Func<GameModeType, string, bool> RecoverWorldSaveImpl;
        public static Func<SavePackage[]> GetAllSavePackagesImpl;
        public static Func<SavePackage[]> GetAllEndlessModeSavePackagesImpl;
        public static Func<SavePackage[]> GetAllStoryModeSavePackagesImpl;
        public static Func<GameModeType, SavePackage, SaveItem> ParseSavePackageImpl;
        public static Func<bool> CheckSaveLoadedImpl;
        public static Func<bool> CheckActorBoundImpl;
        public static Action<GameModeType, string> LoadFromSaveImpl;
        public static Action<GameWorldBase> LoadWorldImpl;
        public static Action PublicSaveImpl;
        public static Func<string, (int min, int sec, int mSec)> GetPasswordImpl;
        public static Action<GameModeType, string> DeleteSaveImpl;
        public static Func<string> GetCurrentWorldSaveIdImpl;
        public static Action EnsurePublicSaveLoadedImpl;
        public static Action EnsureWorldLoadedImpl;
        public static Action<ILevel> CollectActorBehaviourAndBindImpl;
        public static Action ChapterSaveImpl;
        #endregion

        /// <summary>
        /// Set to true by a story-mode AutoSave and reset to false at startup by Reload.
        /// </summary>
        public static bool isNeedToPlayAutoSaveAnim=false;
        /// <summary>
        /// Runs before the first scene loads each time the game starts, so the flag does not keep a
        /// value from a previous run when static state survives between runs in the editor.
        /// </summary>
        [UnityEngine.RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Reload()
        {
            SaveService.isNeedToPlayAutoSaveAnim = false;
        }
        #region SaveLoaded & ActorBind

        /// <summary>
        /// Both flags read as false when their delegate is unassigned, instead of throwing.
        /// </summary>
        public static bool SaveLoaded => CheckSaveLoadedImpl != null && CheckSaveLoadedImpl.Invoke();
        public static object SaveLoaded_Box => SaveLoaded.Wrap();

        public static bool ActorBound => CheckActorBoundImpl != null && CheckActorBoundImpl.Invoke();
        public static object ActorBound_Box => ActorBound.Wrap();



        #endregion
        #region Save & Load
        public static void LoadFromSave(GameModeType gameMode, string saveId)
        {
            LoadFromSaveImpl.Invoke(gameMode, saveId);
        }

        public static void LoadWorld(GameWorldBase world)
        {
            LoadWorldImpl.Invoke(world);
        }
        #endregion


        public static void ClearMemorySave()
        {
            ClearMemorySaveImpl?.Invoke();
        }

        public static void ClearPersistentSave()
        {
            // Unlike ClearMemorySave, this calls its delegate without a null check.
            ClearPersistentSaveImpl.Invoke();
        }

        public static void SaveWorld(IWorld world, string saveId)
        {
            SaveWorldImpl.Invoke(world, saveId);
        }

        public static bool RecoverWorldSave(GameModeType modeType, string saveId)
        {
            return RecoverWorldSaveImpl(modeType, saveId);
        }

        public static void SaveCurrentWorld( string saveId)
        {
            SaveCurrentWorldImpl.Invoke(saveId);
        }

        public static SavePackage[] GetAllSavePackages()
        {
            return GetAllSavePackagesImpl.Invoke();
        }


        private static SavePackage[] GetAllStoryModeSavePackages()
        {
            return GetAllStoryModeSavePackagesImpl.Invoke();
        }


        public static SavePackage[] GetAllEndlessModeSavePackages()
        {
            return GetAllEndlessModeSavePackagesImpl.Invoke();
        }

        public static SaveItem ParseSavePackage(GameModeType gameMode, SavePackage package)
        {
            return ParseSavePackageImpl(gameMode, package);
        }

        public static void PublicSave()
        {
            PublicSaveImpl?.Invoke();
        }

        public static void AutoSave()
        {
            // Story mode always writes to the "auto" slot and asks for the autosave animation;
            // Endless mode writes to the current world's own save id.
            switch (GameStateService.CurrentGameMode)
            {
                case GameModeType.Story:
                    SaveCurrentWorld("auto");
                    SaveService.isNeedToPlayAutoSaveAnim = true;
                    break;
                case GameModeType.Endless:
                    var saveId = GetCurrentWorldSaveId();
                    // An empty Endless save id logs an error and returns before PublicSave, so
                    // nothing is saved at all.
                    if (string.IsNullOrEmpty(saveId))
                    {
                        Debug.LogError("存档Id为空");
                        return;
                    }

                    SaveCurrentWorld(saveId);
                    break;
                // Other modes skip the world save but still reach PublicSave.
                default:
                    break;
            }

            // The public save is written after the world save in every case except the empty-id
            // Endless return.
            PublicSave();
        }


        public static void DeleteSave(GameModeType gameMode, string id)
        {
            DeleteSaveImpl.Invoke(gameMode, id);
        }

        /// <summary>
        /// Returns whatever three-part tuple the delegate gives for this id, and throws if the
        /// delegate is unassigned.
        /// </summary>
        public static (int min, int sec ,int mSec) GetPassword(string passwordId)
        {
            return GetPasswordImpl(passwordId);
        }

        public static string GetCurrentWorldSaveId()
        {
            return GetCurrentWorldSaveIdImpl();
        }

        public static void EnsurePublicSaveLoaded()
        {
            EnsurePublicSaveLoadedImpl();
        }


        public static void EnsureWorldLoaded()
        {
            EnsureWorldLoadedImpl();
        }

        public static void CollectActorBehaviourAndBind(ILevel level)
        {
            CollectActorBehaviourAndBindImpl(level);
        }

        public static void ChapterSave()
        {
            ChapterSaveImpl?.Invoke();
        }
    }
}
