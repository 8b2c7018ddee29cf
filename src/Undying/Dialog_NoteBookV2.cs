/*
 * Shows a grid of diary-note cells, one per plot database entry, browsed with pointer, buttons or
 * the UISystem navigate, submit, cancel and sort events. OnReceiveData stores the close and
 * input-skip callbacks, builds the cells once and fills them through LoadAllNotes. OnSort switches
 * between that full view and LoadLocalNotes for the current location. OnNavigate only records a
 * pending direction, which NavigateUpdate applies each frame under a 0.15 second unscaled
 * cooldown. Selection goes through OnNoteItemSelect, which tracks the index, toggles the submit
 * button and tweens the scrollbar; submitting opens the plot reader and blocks input until
 * OnReadPlotDone.
 */
using DG.Tweening;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using System;
using System.Collections.Generic;
using SF;
using Undying.Service;
using Undying.World;
using Undying.UI;

namespace Undying
{

    public class Dialog_NoteBookV2 : MonoBehaviour, IInputDeviceChangeListener
    {
        [Header("引用")]
        [SerializeField]
        private Transform contentRoot;
        [SerializeField]
        private ScrollRect scrollRect;
        [SerializeField]
        private Scrollbar scrollbar;
        [SerializeField]
        private Text totalCountText;
        [SerializeField]
        private Button submitBtn;
        [SerializeField]
        private Button sortBtn;
        [SerializeField]
        private Button backBtn;
        [SerializeField]
        private GameObject desPanel;
        [SerializeField]
        private Text desText;

        [Header("Prefab")]
        [SerializeField]
        private UINoteItem UINoteItemPrefab;

        /// <summary>
        /// One cell per plot database entry, created on the first OnReceiveData and reused
        /// afterwards; a cell's position in this list equals its Index.
        /// </summary>
        private List<UINoteItem> noteItems;
        /// <summary>
        /// Index of the cell currently highlighted, or -1 when none; used to deselect it when
        /// another cell is chosen or the dialog is disabled.
        /// </summary>
        private int  lastItemIndex;
        /// <summary>
        /// Index that submit and navigation act on, set only by OnNoteItemSelect; while it is -1
        /// navigation does nothing.
        /// </summary>
        private int selectItemIndex;
        /// <summary>
        /// True while the plot reader opened by OnSubmit is showing; navigation, submit and cancel
        /// are ignored until OnReadPlotDone clears it.
        /// </summary>
        private bool isPlotOpening;
        /// <summary>
        /// False for the full list, true for the current-location list; flipped by OnSort.
        /// </summary>
        private bool isLocalShowing;
        private Action onReadPlotDone;
        private Action onCloseCall;
        private Action<bool> onUIInputSkip;
        /// <summary>
        /// Running scroll tween, killed before a new one starts so two tweens never drive the
        /// scrollbar at once.
        /// </summary>
        private Tween tempTween;
        /// <summary>
        /// Direction recorded by OnNavigate and consumed once by NavigateUpdate on the first frame
        /// whose cooldown has passed.
        /// </summary>
        private Direction lastNavigateDirection;

        /// <summary>
        /// Cells per grid row; up and down move by this many indices, so with 5, index 7 goes to 2
        /// or 12.
        /// </summary>
        [SerializeField]
        private int colLength = 5;

        /// <summary>
        /// Unscaled time before which navigation is ignored; starting at -1 lets the first input
        /// through.
        /// </summary>
        private float navigateTimer = -1f;

        private void Awake()
        {
            // Each opening of the dialog delivers its callbacks through this handler.
            GetComponent<BaseUI>().AddReciveDataHandler(OnReceiveData);


            submitBtn.onClick.AddListener(OnSubmit);
            sortBtn.onClick.AddListener(OnSort);
            backBtn.onClick.AddListener(OnCancel);

            totalCountText.text = "";
            onReadPlotDone = OnReadPlotDone;
            noteItems = new List<UINoteItem>();
            // Flags, indices, scrollbar and sort label start in the full-list state before any
            // data arrives.
            ResumeToDefault();
        }

        /// <summary>
        /// 初始化输入设备相关设置
        /// </summary>
        private void Start()
        {
            OnInitInputDeviceListen();
        }

        /// <summary>
        /// 初始化输入设备监听
        /// </summary>
        private void OnInitInputDeviceListen()
        {
            // Applies the current device once, then listens for later changes; OnSwitchInputDevice
            // does nothing in this class.
            OnSwitchInputDevice(InputService.CurrentInputDevice);

            InputService.RegisterInputDeviceChangeListener(this);
        }

        /// <summary>
        /// 销毁时取消输入设备监听
        /// </summary>
        private void OnDestroy()
        {
            InputService.UnregisterInputDeviceChangeListener(this);
        }

        private void OnEnable()
        {
            // The four input handlers are attached only while the dialog is enabled, and OnDisable
            // removes the same four.
            UISystem.SubmitEvent += OnSubmit;
            UISystem.Submit_Sort += OnSort;
            UISystem.NavigateEvent += OnNavigate;
            UISystem.CancelEvent += OnCancel;
            // Clears any direction left over from the last time the dialog was open.
            lastNavigateDirection = Direction.None;
        }

        private void OnDisable()
        {
            // The range check covers -1 and a list that is still empty.
            if (lastItemIndex>=0 && lastItemIndex<noteItems.Count)
            {
                noteItems[lastItemIndex].OnDeselect();
            }
            UISystem.SubmitEvent -= OnSubmit;
            UISystem.Submit_Sort -= OnSort;
            UISystem.NavigateEvent -= OnNavigate;
            UISystem.CancelEvent -= OnCancel;
        }

        private async void OnReceiveData(params object[] args)
        {
            // args must hold the close callback at 0 and the input-skip callback at 1; the casts
            // throw on any other layout.
            onCloseCall = (Action)args[0];
            onUIInputSkip = (Action<bool>)args[1];
            onUIInputSkip(false);

            // Cells are created only on the first open; later opens find the list filled and reuse
            // the same cells.
            if (noteItems.Count==0)
            {
                scrollbar.value = 1;
                int itemCount = SingletonData.PlotDatabase.Count;
                for (int i = 0; i < itemCount; i++)
                {
                    UINoteItem item = GameObject.Instantiate(UINoteItemPrefab, contentRoot);
                    item.Index = i;
                    item.SelectEvent.AddListener(OnNoteItemSelect);
                    noteItems.Add(item);
                }

                // Only the first open waits these two yields before filling the new cells;
                // reopening goes straight to the reset.
                await Task.Yield();
                await Task.Yield();
            }
            // Every open returns to the full view at the top of the list, whichever mode was
            // showing before.
            ResumeToDefault();
            LoadAllNotes();
          
            int nextNeed = MiniGameService.GetNextStoryNeedPlotsCount();
            // A count of 999 hides the hint panel; any other count is formatted into the
            // translated hint and shown.
            if (nextNeed != 999)
            {
                desText.text = string.Format(LanguageService.GetTranslation("UI/Diary/DesPanel/Des"), nextNeed);
                desPanel.SetActive(true);
            }
            else
            {
                desPanel.SetActive(false);
            }
        }

        private void ResumeToDefault()
        {
            isPlotOpening = false;
            isLocalShowing = false;
            lastItemIndex = -1;
            selectItemIndex = -1;
            scrollbar.value = 1;
            // The button reads the Local label because the next press switches to the local view.
            sortBtn.GetComponentInChildren<Text>().text =  LanguageService.GetTranslation("UI_Button_Diary_Local");
        }

        private void LoadAllNotes()
        {
            // Notes are written into the cells in reverse, so the last note lands in cell 0: with
            // 3 notes, note 0 goes to cell 2, note 1 to cell 1 and note 2 to cell 0.
            List<RTD_DiaryNote> notes = GameWorldBase.Instance.noteBooks._diaryNotes;
            int i = 0;
            foreach (var item in notes)
            {
                // Once i reaches the cell count it stops growing, so every later note is skipped.
                if (i>=noteItems.Count)
                {
                    continue;
                }
                noteItems[notes.Count-(i+1)].gameObject.SetActive(true);
                noteItems[notes.Count - (i + 1)].SetupData(notes[i]);
                i++;
            }
            // Cells after the filled ones are shown empty, which also brings back cells
            // LoadLocalNotes hid; with 3 notes and 10 cells, cells 3 to 9 get null data.
            while (i<contentRoot.childCount)
            {
                if (i < noteItems.Count)
                {
                    noteItems[i].gameObject.SetActive(true);
                    noteItems[i].SetupData(null);
                }
                i++;
            }
            // The total reads collected notes against all plot entries.
            totalCountText.text = string.Format(LanguageService.GetTranslation("UI_Des_Diary_Total"), notes.Count, SingletonData.PlotDatabase.Count);
            SelectFirst();
        }

        private void LoadLocalNotes()
        {
            List<RTD_DiaryNote> notes = GameWorldBase.Instance.noteBooks._diaryNotes;
            string locationId = GameLocationService.GetLocationIdByLevelId(LevelService.GetCurrentLevelId());
            int allLocationNotesCount = 0;
            // Counts the plot entries belonging to the current level's location; that many cells
            // stay visible.
            foreach (var item in SingletonData.PlotDatabase.GetAllData())
            {
                if (item.locationId == locationId)
                {
                    allLocationNotesCount++;
                }
            }
            int itemCount = 0;
            foreach (var item in notes)
            {
                // A note's location comes from its scene name with Level_ and _FreeDemo removed,
                // so Level_A3_FreeDemo and Level_A3 both look up A3.
                if (GameLocationService.GetLocationIdByLevelId(item._sceneName.Replace("Level_","").Replace("_FreeDemo","")) == locationId)
                {
                    // Matching notes fill cells from 0 in list order, unlike the reversed order of
                    // LoadAllNotes.
                    noteItems[itemCount].gameObject.SetActive(true);
                    noteItems[itemCount].SetupData(item);
                    itemCount++;
                }
            }
            // With 2 collected notes out of 5 in the location and 20 cells, cells 0 and 1 show
            // notes, 2 to 4 show empty slots and 5 to 19 are hidden.
            for (int i = itemCount; i < allLocationNotesCount; i++)
            {
                noteItems[i].gameObject.SetActive(true);
                noteItems[i].SetupData(null);
            }

            for (int i = allLocationNotesCount; i < noteItems.Count; i++)
            {
                // Hidden cells are skipped by NavigateUpdate.
                noteItems[i].gameObject.SetActive(false);
            }
            totalCountText.text = string.Format(LanguageService.GetTranslation("UI_Des_Diary_Total"), itemCount, allLocationNotesCount);
            SelectFirst();
        }

        private void SelectFirst()
        {
            // Needs at least one cell.
            EventSystem.current.SetSelectedGameObject(noteItems[0].gameObject);
            noteItems[0].OnSelect();
            // Calling OnNoteItemSelect directly sets selectItemIndex, the submit button and the
            // scroll position as soon as the list is loaded.
            OnNoteItemSelect(noteItems[0]);
        }

        private void Close()
        {
            SoundsManager.PlayMenuHighLightSound();
            onCloseCall?.Invoke();
        }

        private void OnSubmit()
        {
            // The submit button is hidden when the selected cell has no note, so this guard also
            // stops UISystem submits on empty cells.
            if (submitBtn.gameObject.activeSelf==false)
            {
                return;
            }
            if (isPlotOpening)
            {
                return;
            }
            // The plot entry is looked up by the note's _loneName; no match leaves the dialog
            // unchanged.
            PlotItem item = SingletonData.PlotDatabase.GetData(noteItems[selectItemIndex].DiaryNote._loneName);
            if (item==null)
            {
                return;
            }
            // Set before showing the reader so repeated submits, navigation and cancel are ignored
            // until onReadPlotDone runs.
            isPlotOpening = true;
            PlotInfo lTemp = PlotItemBehaviour.ConvertPlotConfigToPlotInfo(item);
            GameUI.Instance.Dialog.Show("Dialog_Plot").SendData(OpenPlotType.PlotDialogRead, lTemp, onReadPlotDone);
        }

        private void OnSort()
        {
            isLocalShowing = !isLocalShowing;
            // The label names the mode the next press switches to.
            sortBtn.GetComponentInChildren<Text>().text = isLocalShowing ? LanguageService.GetTranslation("UI_Button_Diary_All") : LanguageService.GetTranslation("UI_Button_Diary_Local");
            if (isLocalShowing)
            {
                LoadLocalNotes();
                return;
            }
            LoadAllNotes();
        }

        private void OnNavigate(Vector2 v2)
        {
            if (isPlotOpening)
            {
                return;
            }
            if (this.selectItemIndex==-1)
            {
                return;
            }

            if (Time.unscaledTime < navigateTimer)
            {
                return;
            }
          
            // Input that fails the checks below leaves no pending move, so a small stick value
            // cancels a queued one.
            lastNavigateDirection = Direction.None;

            var index = selectItemIndex;
            float x = v2.x;
            float y = v2.y;
            // Each axis uses a 0.8 threshold and the horizontal axis is tested first, so a
            // diagonal such as (0.9, -0.9) moves right, not down.
            if (x>0.8f)
            {
                // Left and right step by one index and cross row ends: with colLength 5, Right
                // from index 4 goes to 5.
                if (index<noteItems.Count-1)
                {
                    lastNavigateDirection = Direction.Right;
                }
            }
            else if (x<-0.8f)
            {
                if (index>0)
                {
                    lastNavigateDirection = Direction.Left;
                }
            }
            else if (y<-0.8f)
            {
                // The bounds check uses the same colLength as the move, so the target stays in
                // range.
                if (index + colLength < noteItems.Count)
                {
                    lastNavigateDirection = Direction.Down;
                }
            }
            else if (y > 0.8f)
            {
                if (index - colLength >= 0)
                {
                    lastNavigateDirection = Direction.Up;
                }
            }
        }

        private void NavigateUpdate()
        {
            if (isPlotOpening)
            {
                return;
            }
            if (this.selectItemIndex == -1)
            {
                return;
            }

            if (Time.unscaledTime < navigateTimer)
            {
                return;
            }

            // Applies the pending move; its target index was bounds-checked when OnNavigate
            // recorded it.
            int index = selectItemIndex;
            switch (lastNavigateDirection)
            {
                case Direction.Up:
                    index -= this.colLength;
                    break;
                case Direction.Down:
                    index += this.colLength;
                    break;
                case Direction.Left:
                    index--;
                    break;
                case Direction.Right:
                    index++;
                    break;
                default:
                    return;
            }
            lastNavigateDirection = Direction.None;
            // The cooldown starts even when the target proves hidden, and uses unscaled time so it
            // runs while the game's time scale is 0.
            navigateTimer = Time.unscaledTime + 0.15f;
            // Hidden cells, such as those past the location count in local mode, are never
            // selected.
            if (noteItems[index].gameObject.activeSelf==false)
            {
                return;
            }
            // selectItemIndex is not changed here; only OnNoteItemSelect changes it.
            noteItems[index].OnSelect();

        }

        private void Update()
        {
            NavigateUpdate();
        }

        private void OnCancel()
        {
            if (isPlotOpening)
            {
                return;
            }
            Close();
        }

        private void OnNoteItemSelect(UINoteItem item)
        {
            selectItemIndex = item.Index;
            if (item.DiaryNote==null)
            {
                // The submit button is shown only for cells holding a note, which OnSubmit relies
                // on.
                submitBtn.gameObject.SetActive(false);
            }
            else
            {
                submitBtn.gameObject.SetActive(true);
            }

            // Reselecting the same cell returns early, so the scroll tween is not redone.
            if (selectItemIndex >=0 && lastItemIndex == selectItemIndex)
            {
                return;
            }

            // Deselecting the old cell before recording the new one keeps at most one cell
            // highlighted.
            if (lastItemIndex>=0)
            {
                noteItems[lastItemIndex].OnDeselect();
            }
            lastItemIndex = selectItemIndex;
            RectTransform rectTransform = item.GetComponent<RectTransform>();
            // A negative result means no scroll; otherwise it is the target scrollbar value,
            // tweened over 0.2 s with SetUpdate(true) so it runs on unscaled time.
            float value = UIService.GetScrollBarValue_Vertical(scrollRect, rectTransform, 1.3f);
            if (value >=0 )
            {
                if (tempTween!=null)
                {
                    tempTween.Kill();
                    tempTween = null;
                }
                tempTween = DOTween.To(()=> scrollbar.value, x => scrollbar.value = x, value, 0.2f)
                    .SetUpdate(true).Play();
            }
        }

        private void OnReadPlotDone()
        {
            // Passed to the plot dialog as its completion callback; clearing the flag lets input
            // through again.
            isPlotOpening = false;
        }


        #region INPUT
        /// <summary>
        /// Required by IInputDeviceChangeListener; this dialog changes nothing when the device
        /// switches.
        /// </summary>
        public void OnSwitchInputDevice(InputDeviceModel deviceModel)
        {
        }

        #endregion
    }
}
