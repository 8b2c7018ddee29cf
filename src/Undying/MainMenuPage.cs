using Cysharp.Threading.Tasks;
using DG.Tweening;
using MiniUI;
using System.Linq;
using Undying;
using Undying.Save;
using Undying.Service;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using Undying.Costumes;
using UnityEngine.InputSystem;

namespace Undying
{
    public class MainMenuPage : UIPage
    {
        private MainMenuState _state = MainMenuState.MainMenu;

        [SerializeField]
        private RectTransform _bg;

        [Header("Menu Sub Pages")]
        [SerializeField]
        private UISubPage _mainSubPage = null;

        [SerializeField]
        private UISubPage _storyModeSubPage = null;

        [SerializeField]
        private UISubPage _endlessModeSubPage = null;

        [SerializeField]
        private UISubPage _endlessModeBriefSubPage = null;

        [Space(15)]
        [SerializeField]
        private UISubPage _socialSubPage = null;

        private UISubPage _curMenuPage = null;

        private float _bgInitX;

        private float _mainInitX;

        private float _socialInitX;

        [SerializeField] Animator _AILocalizeNoteAnimator;

        internal enum MainMenuState
        {
            MainMenu,
            StoryMode,
            EndlessMode,
            EnteringGame
        }

        private void Start()
        {
            _mainSubPage.ParentPage = this;
            _storyModeSubPage.ParentPage = this;
            _endlessModeSubPage.ParentPage = this;
            _endlessModeBriefSubPage.ParentPage = this;

            _bgInitX   = _bg.anchoredPosition.x;
            _mainInitX = (_mainSubPage.transform as RectTransform).anchoredPosition.x;

            _socialInitX = (_socialSubPage.transform as RectTransform).anchoredPosition.x;

            DG.Tweening.DOTween.Clear(true);
        }

        public override void OnInit()
        {
            var costumeManager = CostumeManager.Instance;
            if (costumeManager == null)
            {
                costumeManager = GetComponent<CostumeManager>();
            }
            costumeManager.Init();
        }

        public override void OnOpen()
        {
            base.OnOpen();

            UISavePackageCache.GetSavePackages();
            UISavePackageCache.GetEndlessSavePackages();

            ChangeMenuState(MainMenuState.MainMenu);
            bool hasSaveCrash = false;
            (GameModeType gameMode, string slot, bool isReverted) saveInfo = default;

            if (PublicSaveService.CheckEndlessModeUnlocked() && UnityEngine.PlayerPrefs.GetInt("endlessModeUnlockConfirmed", 0) == 0)
            {
                UnityEngine.PlayerPrefs.SetInt("endlessModeUnlockConfirmed", 1);
                string notice = Language.GetTheTranslation("UI/MainMenu/EndlessModeUnlock");
                UIManager.Instance.ShowInfoBox(notice, null);
            }

            foreach (var saveItem in UISavePackageCache.ManualSaveItems.Append(UISavePackageCache.AutoSaveItem).Concat(UISavePackageCache.EndlessModeSaveItems))
            {
                if (!saveItem.isEmpty())
                {
                    GameModeType gameMode = saveItem.isEndlessModeSave ? GameModeType.EndlessMode : GameModeType.StoryMode;
                    var slot = saveItem.isAutoSave ? "auto" : $"Slot{saveItem.id}";
                    if (saveItem.isBroken)
                    {
                        Debug.LogError($"发现存档损坏 {gameMode} {slot},尝试恢复");
                        bool result = Service.SaveService.RecoverWorldSave(gameMode, slot);
                        if (result)
                        {
                            Debug.Log("恢复成功");
                        }
                        else
                        {
                            Service.SaveService.DeleteSave(gameMode, slot);//进度崩了，恢复失败，删除
                            Debug.LogError($"无法恢复存档,删除存档 {gameMode} {slot}");
                        }
                        if (!hasSaveCrash)
                        {
                            hasSaveCrash = true;
                            saveInfo = (gameMode, saveItem.isAutoSave ? LanguageService.GetTranslation("UI/Op/LoadSave/AutoSave") : (saveItem.id + 1).ToString() , result);
                        }
                    }
                }
            }

            if (hasSaveCrash)
            {
                UISavePackageCache.Clear(false);
                UISavePackageCache.Clear(true);
                UISavePackageCache.GetSavePackages();
                UISavePackageCache.GetEndlessSavePackages();
                var gameModeStr = LanguageService.GetTranslation(saveInfo.gameMode == GameModeType.StoryMode ? "UI/MainMenu/StoryMode" : "UI/MainMenu/EndlessMode");
                var info = string.Format(LanguageService.GetTranslation(saveInfo.isReverted ? "UI/MainMenu/SaveCrupted_Reverted" : "UI/MainMenu/SaveCrupted_Permanent"), gameModeStr, saveInfo.slot);
                UIManager.Instance.ShowInfoBox(info, () =>
                {
                    UIManager.Instance.ShowInfoBox(LanguageService.GetTranslation("UI/MainMenu/SaveCrupted_Tip"), null);
                });
            }
        }

        public override void OnClose()
        {
            OnUnCorvered();
            base.OnClose();

            PlatformFiles.SavePlayerPrefsData();
        }

        internal void ChangeMenuState(MainMenuState newState)
        {
            if(_state == MainMenuState.EndlessMode)
            {
                _endlessModeBriefSubPage.Hide();
            }
            _state = newState;
            if (_curMenuPage != null)
            {
                _curMenuPage.Hide();
            }
            switch (_state)
            {
                case MainMenuState.MainMenu:
                    _curMenuPage = _mainSubPage;
                    _mainSubPage.Show();
                    break;
                case MainMenuState.StoryMode:
                    _curMenuPage = _storyModeSubPage;
                    _storyModeSubPage.Show();
                    break;
                case MainMenuState.EndlessMode:
                    _curMenuPage = _endlessModeSubPage;
                    _endlessModeBriefSubPage.Show();
                    _endlessModeSubPage.Show();
                    break;
                case MainMenuState.EnteringGame:
                    Close();
                    break;
            }
        }

        private void MoveUIPosX(RectTransform rectTransform, float x, float dt, Ease ease)
        {
            Vector2 targetPos = new Vector2(x, rectTransform.anchoredPosition.y);
            DOTween.To(() => rectTransform.anchoredPosition, v => rectTransform.anchoredPosition = v,
                                      targetPos, dt).SetEase(ease)
                .SetUpdate(isIndependentUpdate: true);
        }

        public override void OnCorvered()
        {
            if (_state == MainMenuState.EndlessMode)
            {
                _endlessModeBriefSubPage.Hide();
            }

            _curMenuPage.transform.DOKill();
            _bg.transform.DOKill();
            _socialSubPage.transform.DOKill();

            float dt = 0.6f;

            //_curMenuPage
            var menuTransform = _curMenuPage.transform as RectTransform;
            var x = _mainInitX + menuTransform.rect.width;
            MoveUIPosX(menuTransform, x, dt, Ease.InCubic);
            //_bg
            x = _bgInitX + _bg.rect.width * 1.1f;
            MoveUIPosX(_bg, x, dt, Ease.InCubic);
            //_socialSubPage
            var socalTransform = _socialSubPage.transform as RectTransform;
            x = _socialInitX - socalTransform.rect.width;
            MoveUIPosX(socalTransform, x, dt, Ease.InCubic);

            _curMenuPage.OnCorvered();
        }

        public override void OnUnCorvered()
        {
            if (_state == MainMenuState.EndlessMode)
            {
                _endlessModeBriefSubPage.Show();
            }

            _curMenuPage.transform.DOKill();
            _bg.transform.DOKill();
            _socialSubPage.transform.DOKill();

            float dt = 0.6f;

            //_curMenuPage
            var menuTransform = _curMenuPage.transform as RectTransform;
            MoveUIPosX(menuTransform, _mainInitX, dt, Ease.OutCubic);
            //_bg
            MoveUIPosX(_bg, _bgInitX, dt, Ease.OutCubic);
            //_socialSubPage
            var socialTransform = _socialSubPage.transform as RectTransform;
            MoveUIPosX(socialTransform, _socialInitX, dt, Ease.OutCubic);
            _curMenuPage.OnUnCorvered();
            _socialSubPage.OnUnCorvered();
        }

        public override void OnCancelButton()
        {
            _curMenuPage.OnCancelButton();
        }

        public override void OnNavigateButton(int dirx, int diry)
        {
            _curMenuPage.OnNavigateButton(dirx, diry);
        }

        public override void OnSubmitButton()
        {
            _curMenuPage.OnSubmitButton();
        }

        public void StartNewGameStoryMode()
        {
            ChangeMenuState(MainMenuState.EnteringGame);
            UnloadExistScenesTask.CollectAndUnloadScenes();
            Addressables.LoadSceneAsync("Assets/_GameAssets/scenes/cutscene/opening.unity", LoadSceneMode.Additive).WaitForCompletion();
        }

        public void ContinueGameStoryMode(string saveId)
        {
            ChangeMenuState(MainMenuState.EnteringGame);
            GameBoot.GameContinueBoot(GameModeType.StoryMode, saveId);
        }

        public void ContinueChapterSelectGameWorld(string saveId, World.StoryModeGameWorld gameworld)
        {
            ChangeMenuState(MainMenuState.EnteringGame);
            GameBoot.ChapterSelectGameContinueBoot(saveId, gameworld);
        }

        public void StartNewGameEndlessMode(int slotIndex)
        {
            ChangeMenuState(MainMenuState.EnteringGame);
            var worldSetting = GameBoot.DifficultyWorldSetting;
            GameBoot.GameNewBoot(GameModeType.EndlessMode, worldSetting, $"Slot{slotIndex}", null);
        }

        public void ContinueGameEndlessMode(int slotIndex)
        {
            ChangeMenuState(MainMenuState.EnteringGame);
            GameBoot.GameContinueBoot(GameModeType.EndlessMode, $"Slot{slotIndex}");
        }

        public void QuitGame()
        {
            Close();
            GameAnalyticsService.SendDesignEvent("Application:Exit", UnityEngine.Time.realtimeSinceStartup);
#if UNITY_EDITOR
            FMODStudioHelper.EditorStopOneShot();
#endif
            DOTween.KillAll(true);
            UnityEngine.Application.Quit();
        }

        public void PlayAILocalizeNoteAnim()
        {
            _AILocalizeNoteAnimator.Play("AILocalizeNote",0,0f);
        }
    }
}
