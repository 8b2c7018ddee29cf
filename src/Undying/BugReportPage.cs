/*
 * Drives the bug report form: text fields, a game mode and save slot picker, screenshot slots and
 * a send button locked behind a countdown. Each open rebuilds the mode list, preselects the mode
 * of the running world and restarts the countdown, and Update unlocks sending when the countdown
 * hits zero. Screenshots are captured into the first empty slot with the UI hidden. ReportIssue
 * checks the input and the chosen save before handing everything to BugReportManager and showing a
 * waiting page until OnSendComplete fires.
 */
using DG.Util;
using System.Collections;
using System.Collections.Generic;
using Undying.World;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.UI;

namespace Undying
{
    public class BugReportPage : MiniUI.UIPage
    {
        [SerializeField] private Animator _animator;

        [Header("UI objects")]
        [SerializeField] private InputField inputTitle;
        [SerializeField] private InputField inputDescription;
        [SerializeField] private InputField inputEmail;
        [SerializeField] private Dropdown gameModeDropDown;
        [SerializeField] private Dropdown saveSlotsDropDown;
        [SerializeField] private Text timerText;
        [SerializeField] private Button sendBtn;
        [SerializeField]
        private int TimerCD = 30;
        private float _timer;

        /// <summary>
        /// A slot is empty when its texture is null.
        /// </summary>
        public List<RawImage> screenshotSlots;
        private List<Dropdown.OptionData> gameModes = new List<Dropdown.OptionData>();
        private List<Dropdown.OptionData> saveSlots = new List<Dropdown.OptionData>();
        /// <summary>
        /// Slot number passed to BugReportManager; in story mode -1 stands for the autosave file.
        /// </summary>
        private int _saveSlotSelected = -1;
        private Color _colorScreenshotSlotBg;
        private GameModeType _gameModeSelected;

        public override void OnInit()
        {
            gameModeDropDown.onValueChanged.AddListener(OnGameModeSelected);
            saveSlotsDropDown.onValueChanged.AddListener(OnSaveSlotSelected);

            // Tint of the first slot, reused to restore any slot after its screenshot is removed;
            // this needs at least one slot in the list.
            _colorScreenshotSlotBg = screenshotSlots[0].color;
        }

        private void ClearUI()
        {
            inputTitle.text = "";
            inputDescription.text = "";
            inputEmail.text = "";
        }

        public override void OnOpen()
        {
            gameModes.Clear();
            gameModes.Add(new Dropdown.OptionData(Language.GetTheTranslation("UI/MainMenu/StoryMode")));
            gameModes.Add(new Dropdown.OptionData(Language.GetTheTranslation("UI/MainMenu/EndlessMode")));
            gameModeDropDown.ClearOptions();
            gameModeDropDown.AddOptions(gameModes);
            // Preselects story mode when the running world is a StoryModeGameWorld, and endless
            // mode otherwise.
            var isStoryMode = GameWorldBase.Instance is StoryModeGameWorld;
            var selectMode = isStoryMode ? 0 : 1;
            gameModeDropDown.value = selectMode;
            // Called directly so the slot list is rebuilt for the preselected mode even if setting
            // the value raises no change event.
            OnGameModeSelected(selectMode);

            _animator?.Play("open");

            sendBtn.interactable = false;
            // The countdown restarts on every open, so reopening locks sending again for TimerCD
            // seconds.
            _timer = TimerCD;
            timerText.text = $"{_timer}"; 
            timerText.gameObject.SetActive(true);
        }

        public void OnOpenAnimationFinish()
        {
            IsOpened = true;
        }

        private void OnGameModeSelected(int modeIndex)
        {
           
            // The index is cast straight to the enum, so the option order must follow the
            // GameModeType values: the first option becomes value 0 and the second becomes 1.
            _gameModeSelected = (GameModeType)modeIndex;
            var title = Language.GetTheTranslation("UI/Save/Title");
            saveSlots.Clear();
            if (_gameModeSelected == GameModeType.StoryMode)
            {
                // Eleven story options: index 0 is the autosave, and indices 1 to 10 read "title
                // 1" to "title 10"; the selection resets to the autosave, slot -1.
                for (int i = 0; i < 11; i++)
                {
                    var saveSlot = Language.GetTheTranslation("UI/Op/LoadSave/AutoSave");
                    if (i > 0)
                    {
                        saveSlot = title + $" {i}";
                    }

                    Dropdown.OptionData option = new Dropdown.OptionData(saveSlot);
                    saveSlots.Add(option);
                }

                _saveSlotSelected = -1;
            }
            else if (_gameModeSelected == GameModeType.EndlessMode)
            {
                // Ten endless options, "title 1" to "title 10", for slots 0 to 9.
                for (int i = 0; i < 10; i++)
                {
                    Dropdown.OptionData option = new Dropdown.OptionData(title + $" {i + 1}");
                    saveSlots.Add(option);
                }

                _saveSlotSelected = 0;
            }

            saveSlotsDropDown.ClearOptions();
            saveSlotsDropDown.AddOptions(saveSlots);
        }

        /// <summary>
        /// Story index 0 gives -1 (autosave), and index 4 gives slot 3, which becomes
        /// Slot3.storyworld. In endless mode the index is the slot directly.
        /// </summary>
        private void OnSaveSlotSelected(int index)
        {
            if (_gameModeSelected == GameModeType.StoryMode)
            {
                _saveSlotSelected = index-1;
            }
            else if (_gameModeSelected == GameModeType.EndlessMode)
            {
                _saveSlotSelected = index;
            }
        }

        private void Update()
        {
            if (_timer > 0f)
            {
                // Unscaled time keeps the countdown running while the time scale is zero.
                _timer -= Time.unscaledDeltaTime;
                if (_timer <= 0f)
                {
                    _timer = 0f;
                    timerText.gameObject.SetActive(false);

                    sendBtn.interactable = true;
                }

                // Floored for display, so 12.7 seconds left shows as 12.
                timerText.text = $"{Mathf.Floor(_timer)}";
            }
        }

        public override void OnCorvered()
        {
            gameObject.SetActive(false);
        }

        public override void OnUnCorvered()
        {
            gameObject.SetActive(true);
        }

        public void OnBack()
        {
            Close();
        }

        public void TakeScreenshotButton()
        {
            StartCoroutine(TakeScreenshotRoutine());
        }

        /// <summary>
        /// Does nothing when no slot is free. It disables the canvas, shows the HUD and forces blur
        /// off, then waits for the end of the frame so the capture sees the finished frame, and
        /// afterwards undoes each change in reverse order.
        /// </summary>
        public IEnumerator TakeScreenshotRoutine()
        {
            var index = screenshotSlots.FindIndex((ri) => ri.texture == null);
            if (index < 0)
            {
                yield break;
            }
            
            var canvas = MiniUI.UIManager.Instance.canvas;
            if (canvas != null)
            {
                canvas.enabled = false;
            }

            GameUI.Instance.ShowHUD();

            var blurSystem = Systems.BlurSystem.Instance;
            if (blurSystem)
            {
                blurSystem.ForceNoBlur = true;
            }

            yield return new WaitForEndOfFrame();

            screenshotSlots[index].texture = ScreenshotTool.TakeScreenshot();
            // A white tint shows the capture in its true colours.
            screenshotSlots[index].color = Color.white;

            if(blurSystem)
            {
                blurSystem.ForceNoBlur = false;
            }

            GameUI.Instance.HideHUD();

            if (canvas != null)
            {
                canvas.enabled = true;
            }
        }

        public void OpenPainter(int screenshotIndex)
        {
            if(screenshotSlots[screenshotIndex].texture != null)
            {
                var page = MiniUI.UIManager.Instance.OpenDialogPage("BugPainter") as BugPainterPage;
                page.Init(screenshotSlots[screenshotIndex].texture);
            }
        }

        /// <summary>
        /// Empty slots are ignored, and a filled slot is cleared only after the player confirms.
        /// </summary>
        public void RemoveScreenshot(int screenshotIndex)
        {
            if(screenshotSlots[screenshotIndex].texture == null)
            {
                return;
            }

            string msg = Language.GetTheTranslation("UI/BugReport/Warning/DeleteScreenShot");
            MiniUI.UIManager.Instance.ShowConfirmBox(msg, () =>
            {
                screenshotSlots[screenshotIndex].texture = null;
                screenshotSlots[screenshotIndex].color = _colorScreenshotSlotBg;
            });
        }

        /// <summary>
        /// Refuses a blank title or description, or a save that does not exist for the picked mode
        /// and slot, showing a message in each case. Otherwise it collects screenshots in slot
        /// order, skipping empty slots, starts the upload, clears and closes the form, and keeps a
        /// waiting page up until OnSendComplete closes it. Without a manager the page just closes.
        /// </summary>
        public void ReportIssue()
        {
            if(string.IsNullOrWhiteSpace(inputTitle.text) || string.IsNullOrWhiteSpace(inputDescription.text))
            {
                string msg = Language.GetTheTranslation("UI/BugReport/Warning/EmptyContent");
                MiniUI.UIManager.Instance.ShowInfoBox(msg);
                return;
            }

            if (BugReportManager.Instance != null)
            {
                if (!BugReportManager.Instance.IsSaveFileExists(_gameModeSelected, _saveSlotSelected))
                {
                    string msg = Language.GetTheTranslation("UI/BugReport/Warning/EmptySave");
                    MiniUI.UIManager.Instance.ShowInfoBox(msg);
                    return;
                }

                var screenshots = screenshotSlots.FindAll((ri) => ri.texture != null);
                List<Texture2D> ssTexture = new List<Texture2D>();
                foreach(var ss in screenshots)
                {
                    ssTexture.Add((Texture2D)ss.texture);
                }

                BugReportManager.Instance.SendReport(inputTitle.text, inputDescription.text, _gameModeSelected, _saveSlotSelected, ssTexture, inputEmail.text);

                ClearUI();

                Close();

                string uploadingMsg = Language.GetTheTranslation("UI/BugReport/Warning/Uploading");
                MiniUI.CommonWaitingPage waitingPage = MiniUI.UIManager.Instance.ShowWaiting(uploadingMsg);
                // Assigned per report because the manager clears it after firing.
                BugReportManager.Instance.OnSendComplete = () =>
                {
                    if (waitingPage.IsOpened)
                    {
                        waitingPage.Close();
                    }

                    string infoMsg = Language.GetTheTranslation("UI/BugReport/Warning/Uploaded");
                    MiniUI.UIManager.Instance.ShowInfoBox(infoMsg);
                };
            }
            else
            {
                Close();
            }
        }
    }
}
