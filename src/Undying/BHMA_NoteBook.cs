/*
 * Mission task that adds a note to the notebook with its top-display and icon flags, then passes
 * each id in _disableNotes to ChangeNoteStatus.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying
{
    [TaskCategory("Mission")]
    public class BHMA_NoteBook : BHMA_Base
    {
        [Header("笔记Id")]
        [SerializeField]
        private string note_id;
        [Header("顶端显示")]
        [SerializeField]
        private bool _isTopQuest;
        [Header("开启图标")]
        [SerializeField]
        private bool _enableQuestIcon;
        [Header("同时关闭其他笔记")]
        [SerializeField]
        private string[] _disableNotes;
        public override void OnStart()
        {
            NoteBookSystem.Instance.AddNewNote("", note_id, _enableQuestIcon, _isTopQuest);

            // The listed notes are processed after the new note has been added; an empty array
            // only adds the note.
            for(var i=0;i< _disableNotes.Length; ++ i)
            {
                NoteBookSystem.Instance.ChangeNoteStatus(_disableNotes[i]);
            }
        }
    }
}
