/*
 * One diary-note row. It stays locked and blank until given a note, then shows the translated
 * title, the scene name and the in-game time. Clicking it highlights the row, raises SelectEvent
 * and makes it the EventSystem's selected object. OnDeselect only clears the highlight, so the
 * list must call it on the previously selected row.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Undying
{
    /// <summary>
    /// 笔记列表
    /// </summary>
    public class UINoteItem : MonoBehaviour
    {
        [Header("引用")]
        [SerializeField] private GameObject lockMark;             // 锁定标记
        [SerializeField] private GameObject highlight;            // 高亮
        [SerializeField] private Image bgImg;                     
        [SerializeField] private Text timeText;                   // 时间
        [SerializeField] private Text locationText;               // 地点
        [SerializeField] private Text titleText;                  // 标题
        public NoteSelectEvent SelectEvent;
        public RTD_DiaryNote DiaryNote
        {
            get;private set;
        } = null;
        public int Index { get;  set; }

        public void Awake()
        {
            timeText.text = "" ;
            locationText.text = "";
            titleText.text ="";
            lockMark.SetActive(true);
            highlight.SetActive(false);
            // Recreated here, so any listeners have to be added after Awake.
            SelectEvent = new NoteSelectEvent();
        }

        public void SetupData(RTD_DiaryNote diaryNote)
        {
            DiaryNote = diaryNote;
            GetComponent<Button>().onClick.AddListener(OnSelect);
            if(diaryNote != null)
            {
                lockMark.SetActive(false);
                titleText.text = Language.GetTheTranslation("NoteTitle_"+diaryNote._noteId);
                locationText.text = Language.GetTheTranslation("SceneName_"+diaryNote._sceneName);
                // Day is 1-based and uses SecondsPerDay, while hour and minute use fixed 3600 and
                // 60. For example, _sec = 5400 gives "1:30". Minutes are not padded, so _sec =
                // 3660 gives "1:1".
                uint day = diaryNote._sec / Service.TimeService.SecondsPerDay + 1;
                uint hour = (diaryNote._sec / 3600) % 24;
                uint minute =  (diaryNote._sec / 60) % 60; 
                timeText.text = $"Day {day}  {hour}:{minute}";
            }
            else
            {
                lockMark.SetActive(true);
                titleText.text = "";
                locationText.text = "";
                timeText.text = "";
            }
        }

        public void OnSelect()
        {
            highlight.SetActive(true);
            SelectEvent?.Invoke(this);
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public void OnDeselect()
        {
            highlight.SetActive(false);
        }
    }
    public class NoteSelectEvent : UnityEvent<UINoteItem>
    {
    }
}
