/*
 * Fills one note entry from a diary note: title and description come from translation keys
 * NoteTitle_ and NoteDes_ plus the note id, both in bold, and the icon follows the note's
 * _activeIcon flag; DisableIcon hides it when the notebook pools the entry.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Undying
{
    public class Dialog_Notebook_SingleNote : MonoBehaviour
    {
        [SerializeField]
        private Text text_title;

        [SerializeField]
        private Text text_Description;

        [SerializeField]
        private Image Icon;

        string key_title;
        string key_description;


        public void CreateNote(RTD_DiaryNote noteData)
        {
            string noteId = noteData._noteId;
            key_title = "NoteTitle_" + noteId;
            key_description = "NoteDes_" + noteId;
            text_title.text = "<b>" + Language.GetTheTranslation(key_title) + "</b>";
            text_Description.text = "<b>" + Language.GetTheTranslation(key_description) + "</b>";
            Icon.gameObject.SetActive(noteData._activeIcon);
        }

        public void DisableIcon()
        {
            Icon.gameObject.SetActive(false);
        }
    }
}
