/*
 * Story-mode sub-menu of the main menu. Each OnShow rebuilds the navigation group from the
 * "continue", "newGame" and "backBtn" buttons and selects the first one. Continue opens the
 * load-save dialog in story-mode mode. New game records story mode and opens difficulty selection.
 * Back returns the parent MainMenuPage to its main-menu state.
 */
using DG.Tweening;
using MiniUI;
using UnityEngine;

namespace Undying
{
    public class StoryModeSubPage : UISubPage
    {
        [SerializeField] MouseKeyButtonGroup _buttonGroup;

        public void InitButtons()
        {
            _buttonGroup.Clear();
            // Passing true also finds inactive buttons, so "continue" can be shown again after an
            // earlier show hid it.
            var btns = base.gameObject.GetComponentsInChildren<HorverButton>(true);
            foreach (var buttonInst in btns)
            {
                // Reset before a listener is added, because InitButtons runs on every OnShow.
                buttonInst.ResetOnClickListener();
                switch (buttonInst.GetName())
                {
                    case "continue":
                        // With no save packages, the continue button is hidden and kept out of
                        // navigation.
                        if (UISavePackageCache.GetSavePackages().Length == 0)
                        {
                            buttonInst.gameObject.SetActive(false);
                            break;
                        }
                        buttonInst.gameObject.SetActive(true);
                        buttonInst.Button.onClick.AddListener(OnContinueStoryMode);
                        _buttonGroup.AddButton(buttonInst);
                        break;
                    case "newGame":
                        buttonInst.Button.onClick.AddListener(OnNewStoryMode);
                        _buttonGroup.AddButton(buttonInst);
                        break;
                    case "backBtn":
                        buttonInst.Button.onClick.AddListener(OnBack);
                        _buttonGroup.AddButton(buttonInst);
                        break;
                    // Buttons with other names stay out of the group.
                    default:
                        break;
                }
            }
        }

        public override void OnShow()
        {
            InitButtons();
            _buttonGroup.SelectFirst();
        }

        public override void OnUnCorvered()
        {
            _buttonGroup.ReselectCurrent();
        }

        public override void OnCancelButton()
        {
            OnBack();
        }

        public override void OnNavigateButton(int dirx, int diry)
        {
            if (diry != 0)
                _buttonGroup.OnNavigateButton(0, diry);
        }

        public override void OnSubmitButton()
        {
            _buttonGroup.CurrentSelectedButton.OnClick();
        }

        public void OnContinueStoryMode()
        {
            var page = UIManager.Instance.OpenDialogPage("LoadSave", LoadSaveMenuPage.Mode.StoryModeLoadSave) as LoadSaveMenuPage;
        }

        public void OnNewStoryMode()
        {
            // Story mode is stored in GameBoot before the difficulty dialog opens, and the dialog
            // receives the parent page and starts at difficulty 0.
            GameBoot.DifficultySelectGameModeType = GameModeType.StoryMode;
            var page = UIManager.Instance.OpenDialogPage("DifficulityChoose", ParentPage) as DifficulityChoosePage;
            page.InitialDifficulty(0);
        }

        public void OnBack()
        {
            (ParentPage as MainMenuPage).ChangeMenuState(MainMenuPage.MainMenuState.MainMenu);
        }
    }
}
