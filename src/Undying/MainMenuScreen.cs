using Cysharp.Threading.Tasks;
using DG.Tweening;
using DynamicMeshCutter;
using MiniUI;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;
using Undying;
using Undying.Service;
using Undying.Sound;
using Undying.World;

namespace Undying
{
    public class MainMenuScreen : MonoBehaviour
    {
        public static DifficultyType DifficultyType { get; set; }
        public static MainMenuScreen Instance { get; private set; }
        [SerializeField] private GameObject miniUIRoot;
        public GameObject AudioSource;
        [SerializeField] uint unlockEndlessModeDay = 10;

        static bool s_firstOpen = true;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Init()
        {
            s_firstOpen = true;
        }

        async void Start()
        {
            Instance = this;
            GameStateService.GetCurrentGameStateImpl = GetCurrentGameState;
            LevelSystem._firstEnterLevel = true;

            var token = this.GetCancellationTokenOnDestroy();
            SaveService.EnsurePublicSaveLoaded();

            while (!SingletonSceneService.CheckSingletonSceneInitialized())
            {
                token.ThrowIfCancellationRequested();
                await UniTask.Yield();
            }
            miniUIRoot.gameObject.SetActive(true);
            OnMenuSceneLoaded();

            if (HUD_MenuV2.Instance != null)
            {
                HUD_MenuV2.Instance.InstantHide();
            }
        }

        private void OnDestroy()
        {
            GameStateService.GetCurrentGameStateImpl = null;
            _bgm.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            _bgm.release();
        }

        private GameState GetCurrentGameState()
        {
            return GameState.Title;
        }

        private void OnApplicationQuit()
        {
            GraphicsSettingPage.RestoreQualitySettings();
        }

        void OnMenuSceneLoaded()
        {
            CreateAndPlayBGM();

            if (s_firstOpen)
            {
                s_firstOpen = false;
                OnFirstOpen();
            }
            else
            {
                if(GameBoot.inheritSave != null)
                {
                    var confirmStr = LanguageService.GetTranslation("UI/Saveinherit/Difficultyselect/confirm");
                    UIManager.Instance.ShowConfirmBox(confirmStr,()=>
                    {
                        GameBoot.DifficultySelectGameModeType = GameModeType.StoryMode;
                        var difficultyChoosePage = UIManager.Instance.OpenDialogPage("DifficulityChoose") as DifficulityChoosePage;
                        difficultyChoosePage.InitialDifficulty(GameWorldBase.Instance.WorldSetting.presetIndex - 1,true);
                },    
                        () =>
                        {
                            UIManager.Instance.OpenMasterPage("MainMenu");
                            GameBoot.inheritSave = null;
                        }
                    );
                }
                else
                    UIManager.Instance.OpenMasterPage("MainMenu");
            }
        }

        private async void OnFirstOpen()
        {
            Action openMainMenu = () =>
            {
                if (PlayerPrefs.GetInt("firstrun_brightness", 0) == 0)
                {
                    PlayerPrefs.SetInt("firstrun_brightness", 1);
                    UIManager.Instance.OpenMasterPage("GammaAdjust");
                    UIManager.Instance.PreloadPage("LoadSave");
                }
                else
                {
                    UIManager.Instance.OpenMasterPage("MainMenu");
                }
            };

            if (SingletonSceneService.isCracking)
            {
                UnityEngine.Debug.Log("疑似破解版用户，退出游戏");
                var dialogKey = LanguageService.GetTranslation("UI/CommentWall/Warning/Piracy");
                UIManager.Instance.ShowInfoBox(dialogKey, () => {
                    GameAnalyticsService.SendDesignEvent("Application:Exit", UnityEngine.Time.realtimeSinceStartup);
#if UNITY_EDITOR
                    FMODStudioHelper.EditorStopOneShot();
#endif
                    DOTween.KillAll(true);
                    UnityEngine.Application.Quit();
                });
                return;
            }

            if (DLCManager.Instance.HasDLC_Halloween
                && DLCManager.Instance.CheckDlcEnable(FestivalDlc.Halloween))
            {
                await Task.Delay(1000);
                var title = Language.GetTheTranslation("DLCBootSceneTips_Halloween_Term");
                var content = Language.GetTheTranslation("DLCBootSceneTips_Halloween_Des");
                UIManager.Instance.ShowAlertBox(title, content, openMainMenu);
                return;
            }

            openMainMenu();
        }   
     
        FMOD.Studio.EventInstance _bgm;

        void CreateAndPlayBGM()
        {
            _bgm = SoundPlayer.CreateMainMenuBGM(AudioSource.transform.position);
            _bgm.start();

            if (SingletonData.GameSetting.isBELNEZA)
            {
                PauseEventsImmediate();
            }

            SoundConfig.pauseBGMAction = PauseEventsImmediate;
            SoundConfig.resumeBGMAction = ContinueEventsImmediate;
            SoundConfig.refreshBGMVolumeAction = RefreshBGMVolume;
        }
        public void PauseEventsImmediate()
        {
            _bgm.setPaused(true);
        }

        public void ContinueEventsImmediate()
        {
            _bgm.setPaused(false);
        }


        public void RefreshBGMVolume()
        {
            _bgm.setVolume(SoundConfig.BGMVolume);
        }

        public void OnSubmit(InputAction.CallbackContext context)
        {
            if (!Application.isFocused)
            {
                return;
            }
            if (context.performed)
            {
                UIManager.Instance.OnSubmitButton();
            }
        }

        public void OnCancel(InputAction.CallbackContext context)
        {
            if (!Application.isFocused)
            {
                return;
            }
            if (context.performed)
            {
                UIManager.Instance.OnCancelButton();
            }
        }

        public void OnReset(InputAction.CallbackContext context)
        {
            if (!Application.isFocused)
            {
                return;
            }
            if (context.performed)
            {
                UIManager.Instance.OnResetButton();
            }
        }

        public void OnApply(InputAction.CallbackContext context)
        {
            if (!Application.isFocused)
            {
                return;
            }
            if (context.performed)
            {
                UIManager.Instance.OnApplyButton();
            }
        }

        public void OnNavigationPressing(InputAction.CallbackContext context)
        {
            if (!Application.isFocused)
            {
                return;
            }
            if (context.phase == InputActionPhase.Performed)
            {
                var dirx = 0;
                var diry = 0;

                var dir = context.ReadValue<Vector2>();
                if (dir.x < -0.5)
                {
                    dirx = -1;
                }
                else if (dir.x > 0.5)
                {
                    dirx = 1;
                }


                if (dir.y < -0.5)
                {
                    diry = 1;
                }
                else if (dir.y > 0.5)
                {
                    diry = -1;
                }

                if (dirx != 0 || diry != 0)
                {
                    UIManager.Instance.OnNavigatePressingPerformed(dirx, diry);
                }
            }
            else if (context.phase == InputActionPhase.Canceled)
            {
                UIManager.Instance.OnNavigatePressingCancelled();
            }
        }

        public void OnNavigate(InputAction.CallbackContext context)
        {
            if (!Application.isFocused)
            {
                return;
            }
            if (!context.performed)
            {
                return;
            }

            var dirx = 0;
            var diry = 0;

            var dir = context.ReadValue<Vector2>();
            if (dir.x < -0.5)
            {
                dirx = -1;
            }
            else if (dir.x > 0.5)
            {
                dirx = 1;
            }


            if (dir.y < -0.5)
            {
                diry = 1;
            }
            else if (dir.y > 0.5)
            {
                diry = -1;
            }

            if (dirx != 0 || diry != 0)
            {
                UIManager.Instance.OnNavigateButton(dirx, diry);
            }
        }

        public void OnPageLeft(InputAction.CallbackContext context)
        {
            if (!Application.isFocused)
            {
                return;
            }
            if (context.performed)
            {
                UIManager.Instance.OnPageNavigateButton(-1, 1);
            }
        }

        public void OnPageRight(InputAction.CallbackContext context)
        {
            if (!Application.isFocused)
            {
                return;
            }
            if (context.performed)
            {
                UIManager.Instance.OnPageNavigateButton(1, 1);
            }
        }

        public void OnPageLeft2(InputAction.CallbackContext context)
        {
            if (!Application.isFocused)
            {
                return;
            }
            if (context.performed)
            {
                UIManager.Instance.OnPageNavigateButton(-1, 2);
            }
        }

        public void OnPageRight2(InputAction.CallbackContext context)
        {
            if (!Application.isFocused)
            {
                return;
            }
            if (context.performed)
            {
                UIManager.Instance.OnPageNavigateButton(1, 2);
            }
        }

        public void OnRButton(InputAction.CallbackContext context)
        {
            if (!Application.isFocused)
            {
                return;
            }
            if (context.performed)
            {
                UIManager.Instance.OnRButton();
            }
        }
    }
}
