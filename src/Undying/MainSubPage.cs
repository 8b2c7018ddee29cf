/*
 * Builds the main menu's button list and routes each button to a menu action. InitButtons finds
 * the HorverButton children by name, wires each known name to its handler and adds it to
 * _buttonGroup, which then handles selection, navigation and submit. It runs on OnInit and again
 * on every OnShow, so the endless-mode lock state is read again each time the page appears. Story
 * and endless mode switch the parent MainMenuPage's state, the other buttons open dialog pages,
 * and quitting goes through a confirm box.
 */
using MiniUI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Undying.Save;

namespace Undying
{
    public class MainSubPage : UISubPage
    {
        [SerializeField]
        private MouseKeyButtonGroup _buttonGroup;

        public RectTransform endlessModeTextRect;
        public int endlessTextLockWidth;
        public int endlessTextUnlockWidth;

        public Image endlessLockImage;
        public Image languageImage;

        public override void OnInit()
        {
            InitButtons();

        }
        /// <summary>
        /// The group and each button's listeners are cleared first because this runs again on every
        /// OnShow; the rebuild then picks up the current endless-mode unlock state.
        /// </summary>
        public void InitButtons()
        {
            _buttonGroup.Clear();
            // Buttons are added in the order GetComponentsInChildren returns them, which is
            // hierarchy order, so that order is also navigation order and decides what SelectFirst
            // picks.
            HorverButton[] buttons = base.gameObject.GetComponentsInChildren<HorverButton>();
            foreach (var button in buttons)
            {
                button.ResetOnClickListener();
                var btName = button.GetName();
                // A child whose name matches no case gets its listeners reset but is never added
                // to the group, so it cannot be reached by navigation or submit.
                switch (btName)
                {
                    case "storyMode":
                        button.Button.onClick.AddListener(OnStoryMode);
                        _buttonGroup.AddButton(button);
                        break;
                    case "endlessMode":
                        button.Button.onClick.AddListener(OnEndlessMode);
                        _buttonGroup.AddButton(button);
                        // The endless button joins the group even when locked, so it can still be
                        // selected; a locked click is handled in OnEndlessMode.
                        if (PublicSaveService.CheckEndlessModeUnlocked())
                        {
                            endlessModeTextRect.sizeDelta = new Vector2(endlessTextUnlockWidth, endlessModeTextRect.sizeDelta.y);
                            endlessLockImage.gameObject.SetActive(false);
                            button.OnSelectedAction = null;
                            button.OnUnSelectedAction = null;
                        }
                        else
                        {
                            endlessModeTextRect.sizeDelta = new Vector2(endlessTextLockWidth, endlessModeTextRect.sizeDelta.y);
                            endlessLockImage.gameObject.SetActive(true);
                            // While locked, the lock icon turns black when the button is selected
                            // and white when it is not; once unlocked, both actions are cleared so
                            // the hidden icon is not tinted.
                            button.OnSelectedAction = () => endlessLockImage.color = Color.black;
                            button.OnUnSelectedAction = () => endlessLockImage.color = Color.white;
                        }
                        break;
                    case "commentWall":
                        button.Button.onClick.AddListener(OnCommentWall);
                        _buttonGroup.AddButton(button);
                        break;
                    case "costumes":
                        button.Button.onClick.AddListener(OnCostumes);
                        _buttonGroup.AddButton(button);
                        break;
                    case "settingBtn":
                        button.Button.onClick.AddListener(OnSetting);
                        _buttonGroup.AddButton(button);
                        break;
                    case "languageBtn":
                        button.Button.onClick.AddListener(OnLanguage);
                        _buttonGroup.AddButton(button);
                        button.OnSelectedAction = () => languageImage.color = Color.black;
                        button.OnUnSelectedAction = () => languageImage.color = Color.white;
                        break;
                    case "quitBtn":
                        button.Button.onClick.AddListener(OnQuit);
                        _buttonGroup.AddButton(button);
                        break;
                }

            }
        }

        public override void OnShow()
        {
            InitButtons();
            // Selecting the first button after the rebuild means each show starts at the top of
            // the list, not where the user left off.
            _buttonGroup.SelectFirst();
        }

        public override void OnUnCorvered()
        {
            _buttonGroup.ReselectCurrent();
        }

        public override void OnCancelButton()
        {
            // On this top-level page, cancel opens the quit confirmation instead of going back.
            OnQuit();
        }

        public override void OnNavigateButton(int dirx, int diry)
        {
            // Only vertical input moves the selection. For example, a stick pushed right arrives
            // as (1, 0) and is ignored, while (0, -1) is passed on as (0, -1).
            if (diry != 0)
            {
                _buttonGroup.OnNavigateButton(0, diry);
            }

        }

        public override void OnSubmitButton()
        {
            _buttonGroup.CurrentSelectedButton.OnClick();
        }

        /// <summary>
        /// Relies on ParentPage being the MainMenuPage, which MainMenuPage.Start assigns;
        /// ChangeMenuState then hides this sub page and shows the story sub page.
        /// </summary>
        public void OnStoryMode()
        {
            (ParentPage as MainMenuPage).ChangeMenuState(MainMenuPage.MainMenuState.StoryMode);
        }

        public void OnEndlessMode()
        {
            // The unlock is checked again at click time, so a locked mode shows a tip and the menu
            // state stays the same.
            if (PublicSaveService.CheckEndlessModeUnlocked())
            {
                (ParentPage as MainMenuPage).ChangeMenuState(MainMenuPage.MainMenuState.EndlessMode);
            }
            else
            {
                var notice = Language.GetTheTranslation("UI/MainMenu/EndlessModeLockTip");
                UIManager.Instance.ShowInfoBox(notice, null);
            }
        }

        public void OnCostumes()
        {
            UIManager.Instance.OpenDialogPage("Costumes");
        }

        public void OnCommentWall()
        {
            UIManager.Instance.ShowCodyCommentWall();
        }

        public void OnSetting()
        {
            UIManager.Instance.OpenDialogPage("Setting");
        }
        public void OnLanguage()
        {
            UIManager.Instance.OpenDialogPage("Language");
        }

        public void OnQuit()
        {
            var dialogKey = Language.GetTheTranslation("UI/Bootscreen/QuitConfirm");

            // Only the confirm callback quits; passing null for cancel just closes the box and
            // leaves the menu as it is.
            UIManager.Instance.ShowConfirmBox(dialogKey, () => {
                (ParentPage as MainMenuPage).QuitGame();
            }, null);
        }
    }
}
