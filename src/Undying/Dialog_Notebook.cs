/*
 * Shows collected diary notes grouped by day, with notes flagged as top also listed in a separate
 * top group above the scrolling day groups. OnReceiveData stores the close and input-skip
 * callbacks, rebuilds every group through LoadAllNotes and arms the k and k2 counters, which
 * Update uses to re-sort headers for five frames and then reset the scrollbar. Group and note
 * objects are pooled: ClearAllNotes returns them under _prefabPool before each rebuild, and
 * GetNoteGroupDay and GetSingleNote reuse pooled objects before instantiating new ones.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using SF;
using Undying.Service;
using Undying.World;
using Undying.UI;

namespace Undying
{
    public class Dialog_Notebook : MonoBehaviour, IInputDeviceChangeListener
    {
        [Header("Content Trans")]
        [SerializeField]
        private Transform _content_top;

        [SerializeField]
        private Transform _content_scrow;

        [SerializeField]
        private Transform _prefabPool;

        [SerializeField]
        private GameObject[] _groupForTop;

        [SerializeField]
        private GameObject _bar;

        [Header("Prefab")]
        [SerializeField]
        private Dialog_Notebook_NoteGroupDay _prefab_noteGroupDay;

        [SerializeField]
        private Dialog_Notebook_SingleNote _prefab_noteGroupSingle;

        [SerializeField]
        private Button backBtn;

        /// <summary>
        /// One group per distinct note day, rebuilt on each load, so later notes of the same day
        /// join the existing group.
        /// </summary>
        Dictionary<uint, Dialog_Notebook_NoteGroupDay> dicDay = new Dictionary<uint, Dialog_Notebook_NoteGroupDay>();

        /// <summary>
        /// Objects in use by the current load; ClearAllNotes moves every one of them into the pool
        /// lists.
        /// </summary>
        List<Dialog_Notebook_NoteGroupDay> _temp_NoteDays = new List<Dialog_Notebook_NoteGroupDay>();
        List<Dialog_Notebook_SingleNote> _temp_SingleNote = new List<Dialog_Notebook_SingleNote>();

        /// <summary>
        /// Inactive objects parked under _prefabPool, handed out first in, first out by the Get
        /// methods.
        /// </summary>
        List<Dialog_Notebook_NoteGroupDay> _pool_NoteDays = new List<Dialog_Notebook_NoteGroupDay>();
        List<Dialog_Notebook_SingleNote> _pool_SingleNote = new List<Dialog_Notebook_SingleNote>();

        RTD_NoteBooks _noteBook;

        /// <summary>
        /// Group holding top notes, created only when the load finds one; null means no top
        /// section. It is drawn from the day-group pool.
        /// </summary>
        private Dialog_Notebook_NoteGroupDay _tempTopGroup;

        [Header("DebugUse")]
        public DebugNote[] AddEmptyTop;
        public DebugNote[] AddEmptyDay;

        public DebugNote[] AddEmptyDayQuest;
        public DebugNote[] AddEmptyTopQuest;

        Action<bool> onUIInputSkip;
        Action onCloseCall;

        [Serializable]
        public class DebugNote
        {
            public string id;
            public int day = -1;
        }

        private void Awake()
        {
            backBtn.onClick.AddListener(OnCancel);

            GetComponent<BaseUI>().AddReciveDataHandler(OnReceiveData);




            // The four debug lists differ only in the two flags passed: the Quest lists pass true
            // as the first flag, the Top lists true as the second.
            for (int i = 0; i < AddEmptyDay.Length; i++)
            {
                NoteBookSystem.Instance.AddNewNoteDebug(AddEmptyDay[i].id, AddEmptyDay[i].day, false, false);
            }

            for (int i = 0; i < AddEmptyTop.Length; i++)
            {
                NoteBookSystem.Instance.AddNewNoteDebug(AddEmptyTop[i].id, AddEmptyTop[i].day, false, true);
            }


            for (int i = 0; i < AddEmptyDayQuest.Length; i++)
            {
                NoteBookSystem.Instance.AddNewNoteDebug(AddEmptyDayQuest[i].id, AddEmptyDayQuest[i].day, true, false);
            }

            for (int i = 0; i < AddEmptyTopQuest.Length; i++)
            {
                NoteBookSystem.Instance.AddNewNoteDebug(AddEmptyTopQuest[i].id, AddEmptyTopQuest[i].day, true, true);
            }
        }

        private void OnEnable()
        {
            UISystem.CancelEvent += OnCancel;
        }

        private void OnDisable()
        {
            UISystem.CancelEvent -= OnCancel;
        }

        private void OnCancel()
        {
            SoundsManager.PlayMenuHighLightSound();
            onCloseCall?.Invoke();
        }

        /// <summary>
        /// Frame counters set to 1 by OnReceiveData; 0 means idle.
        /// </summary>
        int k = 0;
        int k2 = 0;
        void Start()
        {
            _noteBook = GameWorldBase.Instance.noteBooks;

            OnInitInputDeviceListen();
        }


        /// <summary>
        /// 初始化输入设备监听
        /// </summary>
        private void OnInitInputDeviceListen()
        {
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

        void Update()
        {
            if (_tempTopGroup)
            {
                // k goes from 1 to 6 over five frames, sorting each time, then resets to 0 and
                // moves the bar to 0; with no top group k stays at 1 and neither step runs.
                if (k >= 1)
                {
                    _tempTopGroup.Sort();
                    k++;
                    if (k > 5)
                    {
                        k = 0;
                        _bar.GetComponent<Scrollbar>().value = 0;
                    }
                }
            }

            if (_temp_NoteDays.Count > 0)
            {
                // Only the first day group is re-sorted, on the same five-frame schedule, and it
                // also sets the scrollbar to 0 when done.
                if (k2 >= 1)
                {
                    _temp_NoteDays[0].Sort();
                    k2++;
                    if (k2 > 5)
                    {
                        k2 = 0;
                        _bar.GetComponent<Scrollbar>().value = 0;
                    }
                }
            }
        }

        void OnReceiveData(params object[] args)
        {
            onCloseCall = (Action)args[0];
            onUIInputSkip = (Action<bool>)args[1];
            onUIInputSkip(false);
            // Arming both counters before the rebuild makes Update start re-sorting on the next
            // frame.
            k = 1;
            k2 = 1;
            LoadAllNotes();
            // Gives EventSystem focus to the scrollbar object.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(_bar);
        }

        private void LoadAllNotes()
        {
            // Every object from the last load goes back to the pool first, so each open starts
            // from empty groups.
            ClearAllNotes();
            List<RTD_DiaryNote> notes = GameWorldBase.Instance.noteBooks._diaryNotes;
            for (int i = 0; i < notes.Count; i++)
            {
                RTD_DiaryNote note = notes[i];
                Dialog_Notebook_NoteGroupDay tempDay;
                Dialog_Notebook_SingleNote single;
                // A top note is placed twice: in the shared top group with day -1, which labels it
                // as a top mission, and again below in its day group.
                if (note._isTop)
                {
                    if (_tempTopGroup == null)
                    {
                        _tempTopGroup = GetNoteGroupDay();
                    }
                    var topNote = GetSingleNote();
                    topNote.CreateNote(note);
                    _tempTopGroup.AddNote(topNote,-1);
                    _temp_SingleNote.Add(topNote);
                }

                uint day = note._day;
                // Notes on days 1, 1 and 2 give two day groups, the first holding two notes; if
                // one of them is top, a top group and one more note object are added.
                if (!dicDay.ContainsKey(day))
                {
                    tempDay = GetNoteGroupDay();
                    dicDay.Add(day, tempDay);
                    _temp_NoteDays.Add(tempDay);
                    tempDay.transform.SetParent(_content_scrow);
                }
                else
                {
                    tempDay = dicDay[day];
                }

                single = GetSingleNote();
                single.CreateNote(note);
                tempDay.AddNote(single, (int)day);
                _temp_SingleNote.Add(single);
            }

            // The _groupForTop objects are shown only when at least one top note exists.
            if (_tempTopGroup)
            {
                for (int i = 0; i < _groupForTop.Length; i++)
                {
                    _groupForTop[i].SetActive(true);
                }
                _tempTopGroup.transform.SetParent(_content_top);
            }
            else
            {
                for (int i = 0; i < _groupForTop.Length; i++)
                {
                    _groupForTop[i].SetActive(false);
                }
            }

            for (int i = 0; i < _temp_NoteDays.Count; i++)
            {
                _temp_NoteDays[i].transform.SetParent(_content_scrow);
            }
        }

        void ClearAllNotes()
        {
            // Groups and notes are reparented to the pool root and deactivated; notes also get
            // their icon hidden so a reused note starts without it.
            for (int i = 0; i < _temp_NoteDays.Count; i++)
            {
                _temp_NoteDays[i].transform.SetParent(_prefabPool);
                _pool_NoteDays.Add(_temp_NoteDays[i]);
                _temp_NoteDays[i].gameObject.SetActive(false);
            }

            for (int i = 0; i < _temp_SingleNote.Count; i++)
            {
                _temp_SingleNote[i].transform.SetParent(_prefabPool);
                _temp_SingleNote[i].DisableIcon();
                _pool_SingleNote.Add(_temp_SingleNote[i]);
                _temp_SingleNote[i].gameObject.SetActive(false);
            }

            // The top group is a day-group object too, so it joins the day-group pool.
            if (_tempTopGroup != null)
            {
                _tempTopGroup.transform.SetParent(_prefabPool);
                _pool_NoteDays.Add(_tempTopGroup);
                _tempTopGroup.gameObject.SetActive(false);
            }

            _tempTopGroup = null;

            _temp_SingleNote.Clear();
            _temp_NoteDays.Clear();
            dicDay.Clear();
        }

        /// <summary>
        /// Pooled objects are reactivated but keep _prefabPool as parent, and new ones are
        /// instantiated there too, so callers must reparent them.
        /// </summary>
        Dialog_Notebook_NoteGroupDay GetNoteGroupDay()
        {
            Dialog_Notebook_NoteGroupDay day;
            if (_pool_NoteDays.Count > 0)
            {
                day = _pool_NoteDays[0];
                _pool_NoteDays.RemoveAt(0);
                day.gameObject.SetActive(true);
            }
            else
            {
                day = Instantiate(_prefab_noteGroupDay, _prefabPool);
            }
            return day;
        }

        Dialog_Notebook_SingleNote GetSingleNote()
        {
            Dialog_Notebook_SingleNote day;
            if (_pool_SingleNote.Count > 0)
            {
                day = _pool_SingleNote[0];
                _pool_SingleNote.RemoveAt(0);
                day.gameObject.SetActive(true);
            }
            else
            {
                day = Instantiate(_prefab_noteGroupSingle, _prefabPool);
            }
            return day;
        }


        #region INPUT
        /// <summary>
        /// 处理当前输入设备的变化
        /// </summary>
        public void OnSwitchInputDevice(InputDeviceModel deviceModel)
        {
            // Runs once from Start and again on each device change, swapping the back button's
            // image for the platform's Back button sprite.
            backBtn.targetGraphic.GetComponent<Image>().sprite = PlatformInputService.GetButtonSprite(ButtonDefine.Back, false);
        }

        #endregion
    }
}
