/*
 * Runs the save-slot menu in one of three modes passed to OnOpen: loading a story save, picking a
 * slot for a new endless game, or loading an endless save. OnInit collects the slot rows once and
 * wires each row's click to OnLoadSaveBtn. Each OnOpen rebuilds the button group, resets every
 * slot to empty, then fills slots from UISavePackageCache by save id. Selection changes update
 * which buttons can be clicked and tween the scrollbar toward the selected row, and the mouse
 * wheel tweens it too. Confirming dispatches by mode to start, continue or load a game, sometimes
 * through a confirmation box or the chapter-select dialog.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using MiniUI;
using UnityEngine.InputSystem;
using Undying.Service;
using Undying.Save;
using Undying.World;

namespace Undying
{
public class LoadSaveMenuPage : UIPage {
    /// <summary>
    /// Passed boxed as the OnOpen argument; it decides the title, which saves fill the slots and
    /// what clicking a slot does.
    /// </summary>
    public enum Mode {
        StoryModeLoadSave,

        EndlessModeNewSelectSlot,
        EndlessModeLoadSave
    }

    [SerializeField] private Text _title;
    [SerializeField] private MouseKeyButtonGroup _buttonGroup;

    [SerializeField] private GameObject _StoryModeOnlyNodes;
    [SerializeField] private Animator _animator;
    [SerializeField] private ButtonController _btnConfirm;
    [SerializeField] private ScrollRect _scrollView;
    [SerializeField] private Scrollbar _scrollBar;
    [SerializeField] private HorverButton _autoSaveBtn;
    [SerializeField] private GameObject _slots;
    [SerializeField] private Text skillPtText;

    /// <summary>
    /// Scrollbar change per wheel step, in the scrollbar's 0 to 1 range.
    /// </summary>
    [SerializeField] private float _scrollSpeed = 0.5f;

    /// <summary>
    /// Six star animators; OnOpen blinks the first skillPt of them.
    /// </summary>
    [SerializeField] private Animator[] stars = new Animator[6];

    private LoadSaveItem _saveItemAuto;
    private List<LoadSaveItem> _slotSaveItems = new List<LoadSaveItem>();

    private Mode _mode;

    /// <summary>
    /// Measured once at init with the story-only nodes included; endless modes subtract
    /// _storyOnlyItemsHeight from it.
    /// </summary>
    private float _contentHeightFull;
    private float _storyOnlyItemsHeight;

    public override void OnInit() {
        _contentHeightFull = _scrollView.content.sizeDelta.y;
        _storyOnlyItemsHeight = _StoryModeOnlyNodes.GetComponent<RectTransform>().sizeDelta.y;

        _autoSaveBtn.Button.onClick.AddListener(OnLoadSaveBtn);
        _saveItemAuto = _autoSaveBtn.GetComponent<LoadSaveItem>();

        _slotSaveItems.Clear();
        var saveBtns = _slots.GetComponentsInChildren<HorverButton>();
        foreach (var btn in saveBtns) {
            btn.Button.onClick.AddListener(OnLoadSaveBtn);
            _slotSaveItems.Add(btn.GetComponent<LoadSaveItem>());
        }

        var input = InputService.PlayerInput.UI;
        // Removed in OnDestroy, which skips the removal when PlayerInput is already null.
        input.ScrollWheel.performed += OnScrowWheel;
    }

    private void OnDestroy() {
        if (InputService.PlayerInput == null) return;

        InputService.PlayerInput.UI.ScrollWheel.performed -= OnScrowWheel;
    }

    public override void OnOpen(object ins) {
        _animator?.Play("open");
        // ins must be a boxed Mode; any other value makes this unboxing cast throw.
        _mode = (Mode)ins;
        // Must run before SelectFirst so the group already holds the rebuilt buttons.
        InitLoadSaveMenu();
        _buttonGroup.OnSelectButtonDelegate = OnSelectButton;
        _buttonGroup.OnNavigateDelegate = AutoScrollToCurrent;
        _buttonGroup.SelectFirst();

        int skillPt = PublicSave.Instance.skillPt;
        skillPtText.text = string.Format(Language.GetTheTranslation("UI/LoadSave/SkillPt_Title"), skillPt);
        // Example: skillPt 2 blinks stars 0 and 1 and sets the other four to starDefault; any
        // skillPt of 6 or more lights all six.
        for (int i = 0; i < 6; i++) {
            if (i < skillPt) {
                stars[i].Play("blink");
            }
            else {
                stars[i].Play("starDefault");
            }
        }

        // Value 1 is the position that AutoScrollToCurrent gives the first button.
        _scrollBar.value = 1;
    }
    
    public void OnOpenAnimationFinish()
    {
        IsOpened = true;
    }

    public override void OnCorvered() {
        gameObject.SetActive(false);
    }

    public override void OnUnCorvered() {
        gameObject.SetActive(true);
        _buttonGroup.ReselectCurrent();
    }

    private void InitLoadSaveMenu() {
        _buttonGroup.Clear();

        switch (_mode) {
            case Mode.StoryModeLoadSave:
                _title.text = Language.GetTheTranslation("UI/Save/LoadSaveDes");
                _StoryModeOnlyNodes.SetActive(true);
                // Only story mode adds the auto-save button, and it goes first, so in story mode
                // slot i sits at group index i + 1.
                _buttonGroup.AddButton(_autoSaveBtn);
                break;

            case Mode.EndlessModeNewSelectSlot:
                _title.text = Language.GetTheTranslation("UI/MainMenu/EndlessMode/NewGame/SelectSlotTitle");
                _StoryModeOnlyNodes.SetActive(false);
                break;
            case Mode.EndlessModeLoadSave:
                _title.text = Language.GetTheTranslation("UI/Save/LoadSaveDes");
                _StoryModeOnlyNodes.SetActive(false);
                break;
        }

        for (int i = 0; i < _slotSaveItems.Count; i++) {
            var btn = _slotSaveItems[i].gameObject.GetComponent<HorverButton>();
            _buttonGroup.AddButton(btn);

            // Every slot is reset to empty with its own index first, so slots with no cached save
            // stay empty and keep SlotIndex equal to i.
            _slotSaveItems[i].SetSaveItem(i, SaveItem.Empty);
        }

        if (_mode == Mode.StoryModeLoadSave) {
            _scrollView.content.sizeDelta = new Vector2(_scrollView.content.sizeDelta.x, _contentHeightFull);

            var autoSaveItem = UISavePackageCache.AutoSaveItem;
            _saveItemAuto.SetSaveItem(-1, autoSaveItem);

            var manualItems = UISavePackageCache.ManualSaveItems;

            for (int i = 0; i < manualItems.Count; ++i) {
                var si = manualItems[i];
                // The save's id selects the slot row; ids past the slot count are logged and
                // skipped.
                if (si.id >= _slotSaveItems.Count) {
                    Debug.LogError($"save slot id {si.id} out of bounds.");
                }
                else {
                    // Passing -1 with skipIdx true keeps the index and label set by the reset
                    // loop.
                    _slotSaveItems[si.id].SetSaveItem(-1, si, true);
                }
            }
        }
        else {
            _scrollView.content.sizeDelta = new Vector2(_scrollView.content.sizeDelta.x, _contentHeightFull - _storyOnlyItemsHeight);

            var allItems = UISavePackageCache.EndlessModeSaveItems;
            for (var i = 0; i < allItems.Count; ++i) {
                var si = allItems[i];
                if (si.id >= _slotSaveItems.Count) {
                    Debug.LogError($"save slot id {si.id} out of bounds.");
                }
                else {
                    _slotSaveItems[si.id].SetSaveItem(-1, si, true);
                }
            }
        }
        if(_mode == Mode.EndlessModeNewSelectSlot) {
            // add on select event to show page
            for (int i = 0; i < _slotSaveItems.Count; i++) {
                var slotSaveItem = _slotSaveItems[i];
                var btn = slotSaveItem.gameObject.GetComponent<HorverButton>();
                // Emptiness is read after the slots are filled, so the placeholder appears only
                // when an empty slot is selected.
                var isEmptySave = slotSaveItem.GetSaveItem().isEmpty();

                btn.OnSelectedAction = () => { slotSaveItem.ShowEndlessEmptyPlaceHolder(isEmptySave); };
                btn.OnUnSelectedAction = () => { slotSaveItem.ShowEndlessEmptyPlaceHolder(false); };
            }

        }
        else {
            // Clears handlers set during an earlier new-endless-game opening so they no longer
            // fire in the other modes.
            for (int i = 0; i < _slotSaveItems.Count; i++) {
                var btn = _slotSaveItems[i].gameObject.GetComponent<HorverButton>();
                btn.OnSelectedAction = null;
                btn.OnUnSelectedAction = null;
            }
        }
        
    }

    private void OnSelectButton() {
        // Load modes make empty slots unclickable and disable the confirm button; picking a slot
        // for a new game allows every slot.
        if (_mode == Mode.StoryModeLoadSave || _mode == Mode.EndlessModeLoadSave) {
            var curButton = _buttonGroup.CurrentSelectedButton;
            var loadSaveItem = curButton.GetComponent<LoadSaveItem>();
            if (loadSaveItem) {
                var saveItem = loadSaveItem.GetSaveItem();
                bool interactable = !saveItem.isEmpty();
                curButton.Button.interactable = interactable;
                _btnConfirm.interactable = interactable;
            }
        }
        else {
            _buttonGroup.CurrentSelectedButton.Button.interactable = true;
            _btnConfirm.interactable = true;
        }
    }

    public void OnLoadSaveBtn() {
        switch (_mode) {
            case Mode.StoryModeLoadSave:
                OnStoryLoadSaveBtn();
                break;

            case Mode.EndlessModeLoadSave:
                OnEndlessLoadSaveBtn();
                break;

            case Mode.EndlessModeNewSelectSlot:
                OnEndlessNewGameBtn();
                break;
        }
    }
    public void OnEndlessNewGameBtn() {
        // Acts only when the master page is MainMenu; an occupied slot first asks before it is
        // overwritten.
        if(UIManager.Instance.CurrentMasterPage.PageId.Equals("MainMenu")) {
            var mainMenuPage = UIManager.Instance.CurrentMasterPage as MainMenuPage;
            var curSaveItem = _buttonGroup.CurrentSelectedButton.GetComponent<LoadSaveItem>();
            if (curSaveItem) {
                if(!curSaveItem.GetSaveItem().isEmpty()) {
                    string message = Language.GetTheTranslation("UI/OverwriteSaveData");
                    UIManager.Instance.ShowConfirmBox(message, () => {
                        Close();

                        mainMenuPage.StartNewGameEndlessMode(curSaveItem.SlotIndex);
                    }, null);
                }
                else {
                    Close();

                    mainMenuPage.StartNewGameEndlessMode(curSaveItem.SlotIndex);
                }
            }
        }
    }
    public void OnEndlessLoadSaveBtn() {
        var curSaveItem = _buttonGroup.CurrentSelectedButton.GetComponent<LoadSaveItem>();
        if (curSaveItem) {

            if (curSaveItem.GetSaveItem().isEmpty())
                return;

            Close();
            var mainMenuPage = UIManager.Instance.CurrentMasterPage as MainMenuPage;
            mainMenuPage.ContinueGameEndlessMode(curSaveItem.SlotIndex);

        }
    }
    public void OnStoryLoadSaveBtn() {
        // From the main menu the save loads at once; from any other master page a warning box must
        // be accepted first.
        if (UIManager.Instance.CurrentMasterPage.PageId.Equals("MainMenu")) {
            LoadSave(true);
        }
        else {
            string message = Language.GetTheTranslation("UI/Pause/LoadSaveWarning");
            UIManager.Instance.ShowConfirmBox(message, () => {
                LoadSave(false);
            }, null);
        }
    }
    public void LoadSave(bool fromMainMenu) {
        var curSaveItem = _buttonGroup.CurrentSelectedButton.GetComponent<LoadSaveItem>();
        if (curSaveItem) {

            var saveItem = curSaveItem.GetSaveItem();

            if(saveItem.isEmpty())
                return;

            // Ids are "auto" or "Slot" plus the save id, e.g. "Slot2" for id 2; the same id is
            // looked up in ChapterSave and passed to the loaders.
            string saveId;
            if (saveItem.isAutoSave)
            {
                saveId = "auto";
            }
            else
            {
                saveId = $"Slot{curSaveItem.GetSaveItem().id}";
            }
            StoryModeGameWorld storyWorld = null;
            if (LoadSaveSystem.Instance.ChapterSave != null) {
                // A save with chapter data opens the chapter-select dialog instead of loading, and
                // this page stays open.
                if (LoadSaveSystem.Instance.ChapterSave.ContainsKey(saveId)) {
                    storyWorld = LoadSaveSystem.Instance.ChapterSave[saveId];
                    OpenLoadSaveChapterSelectPage(curSaveItem, storyWorld);
                    return;
                }
            }
            Close();

            if (fromMainMenu)
            {
                var page = UIManager.Instance.CurrentMasterPage as MainMenuPage;
                page.ContinueGameStoryMode(saveId);
            }
            else
            {
                // Outside the main menu the master page is cast to PausePage, and its OnBack runs
                // before the story game boots.
                var curPage = UIManager.Instance.CurrentMasterPage as PausePage;
                curPage.OnBack();

                GameBoot.GameContinueBoot(GameModeType.StoryMode, saveId);
            }
        }
    }
    public void OpenLoadSaveChapterSelectPage(LoadSaveItem autoSaveId, StoryModeGameWorld characterSelectSaveWorld) {
        UIManager.Instance.OpenDialogPage("LoadSaveChapterSelect", new object[] {autoSaveId, characterSelectSaveWorld });
    }

    public override void OnCancelButton() {
        Close();
    }


    private void AutoScrollToCurrent()
    {
        var curIndex = _buttonGroup.CurrentBtnIndex;
        var total = _buttonGroup.BtnCount - 1;
        // Kept at 1 or more so a single button avoids dividing by zero. Example: 5 buttons at
        // index 2 gives total 4 and value 1 - 2/4 = 0.5.
        total = total <= 0 ? 1 : total;

        float toValue = 1f - curIndex / (float)total;
        toValue = Mathf.Clamp(toValue, 0f, 1f);
        // SetUpdate(true) runs the tween on unscaled time, so it still moves while the time scale
        // is 0.
        DOTween.To(() => _scrollBar.value, x => _scrollBar.value = x, toValue, 0.5f).SetUpdate(true).Play();
    }

    public override void OnNavigateButton(int dirx, int diry) {
        if (diry != 0) {
            // Horizontal input is dropped; only vertical input moves the selection.
            _buttonGroup.OnNavigateButton(0, diry);
        }
    }

    public override void OnNavigatePressingPerformed(int dirx, int diry) {
        _buttonGroup.OnNavigatePressingPerformed(dirx, diry);
    }
    
    public override void OnNavigatePressingCancelled() {
        _buttonGroup.OnNavigatePressingCancelled();
    }
    
    private void OnScrowWheel(InputAction.CallbackContext context)
    {
        var scrollValue = InputService.PlayerInput.UI.ScrollWheel.ReadValue<Vector2>();
        // The int cast ignores wheel values between -1 and 1; otherwise only the sign matters, and
        // each event moves the bar by _scrollSpeed.
        if ((int)scrollValue.y != 0) {
            var dir = scrollValue.y > 0 ? 1 : -1;
            var toValue = _scrollBar.value + dir * _scrollSpeed;
            toValue = Mathf.Clamp(toValue, 0f, 1f);
            DOTween.To(() => _scrollBar.value, x => _scrollBar.value = x, toValue, 0.5f).SetUpdate(true).Play();
        }
    }

    public override void OnSubmitButton() {
        var curButton = _buttonGroup.CurrentSelectedButton;

        // OnSelectButton sets interactable, so submitting on an empty slot in the load modes does
        // nothing.
        if (curButton.Button.interactable) {
            curButton.OnClick();
        }
    }
}
}
