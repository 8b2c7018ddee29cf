/*
 * Holds a set of notes under one header that shows a day number, or the top-mission label when the
 * day is negative. AddNote reparents a note into the group, relabels the header and moves it to
 * the last sibling slot; Sort repeats that final move.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class Dialog_Notebook_NoteGroupDay : MonoBehaviour
    {
        [SerializeField]
        private Text text_Day;

        [SerializeField]
        private Transform transform_Day;

        [SerializeField]
        private Image image_Day;

        void SetDay(int day)
        {
            // Top group: bold translated label in white on a red badge; any other day uses the
            // day-count format in black on white.
            if (day < 0)
            {
                string top = Language.GetTheTranslation("UI_Notebook_TopMission");
                text_Day.text = "<b>" + top + "</b>";
                text_Day.color = Color.white;
                image_Day.color = Color.red;
            }
            else
            {
                text_Day.text = "<b>" + string.Format(Language.GetTheTranslation("UI_Notebook_DayCount"), day.ToString()) + "</b>";
                text_Day.color = Color.black;
                image_Day.color = Color.white;
            }
        }

        public void AddNote(Dialog_Notebook_SingleNote singleNote, int day)
        {
            singleNote.transform.SetParent(this.transform);
            SetDay(day);
            transform_Day.SetSiblingIndex(transform.childCount - 1);
        }

        public void Sort()
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                transform_Day.SetSiblingIndex(i);
            }
        }
    }
}
