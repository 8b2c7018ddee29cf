/*
 * Remembers the icon's anchored position on Awake. DeActive puts the icon back at that position
 * and then deactivates NoteRoot.
 */
using UnityEngine;

namespace Undying
{
    public class HUDNoteIconAnimEvent : MonoBehaviour
    {
        Vector2 NoteIconOriginalAnchorPos;
        
        [SerializeField] private GameObject NoteRoot;

        void Awake()
        {
            NoteIconOriginalAnchorPos = this.GetComponent<RectTransform>().anchoredPosition;
        }

        public void DeActive()
        {
            this.GetComponent<RectTransform>().anchoredPosition = NoteIconOriginalAnchorPos;
            NoteRoot.SetActive(false);
        }
    }
}
