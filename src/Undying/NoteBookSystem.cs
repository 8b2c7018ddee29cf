/*
 * Game system that records diary notes in the current game world's notebook, which is stored with
 * the world's save data. OnLoad publishes the instance as the static Instance. Each note is
 * stamped with the current game time, a day and a scene key. A note whose id already exists is
 * rejected with an error log.
 */
using System;
using System.Linq;
using Undying.Item;
using Undying.Service;
using Undying.World;
using UnityEngine;
using Undying.GameSystem;
using UnityEngine.SceneManagement;

namespace Undying
{
    [UnityEngine.CreateAssetMenu(menuName = "Undying/Systems/NoteBookSystem")]
    public class NoteBookSystem : GameSystemBase
    {
        #region Variable

        [SerializeField] private PlotCollectionDataBase plotCollectionDataBase;

        /// <summary>
        /// Localization key prefixes. The scene key is built as Key_Prefix, then the level id, then
        /// Key_Postfix, so level id 3 gives "Level_3_FreeDemo".
        /// </summary>
        public const string Key_Title = "NoteTitle_";
        public const string Key_Description = "NoteDes_";
        public const string Key_Location = "SceneName_";
        public const string Key_Prefix = "Level_";
        public const string Key_Postfix = "_FreeDemo";


        /// <summary>
        /// 静态引用
        /// </summary>
        public static NoteBookSystem Instance;

        #endregion

        protected override void OnLoad()
        {
            Instance = this;
        }
        
        /// <summary>
        /// 在游戏中Note会在GameWorld中记录,其数据会随SaveData一同存储, 加载Save后会重新生成
        /// </summary>
        public void AddNewNote(string loneName, string id, bool activeIcon = false, bool isTop = false)
        {
            uint time = TimeService.GetGameTotalSeconds();
            int day = TimeService.GetCurrentDay();
            string sceneName = Key_Prefix + LevelService.GetCurrentLevelId() + Key_Postfix;
            // The stored day is the current day plus one.
            var newNote = new RTD_DiaryNote(time, day + 1, sceneName, loneName, id, activeIcon, isTop);
            AddNote(newNote);
            Debug.LogFormat("Add Note Title : {0}", new object[] {Language.GetTheTranslation(Key_Title + id)});
            Debug.Log(loneName + "," + id);
        }

        /// <summary>
        /// Creates the notebook lazily. Duplicate ids are logged and dropped, so the first note
        /// with a given id is the one kept.
        /// </summary>
        private static void AddNote(RTD_DiaryNote note)
        {
            var gameWorld = GameWorldBase.Instance;
            if (gameWorld.noteBooks == null)
            {
                gameWorld.noteBooks = new RTD_NoteBooks();
            }
            
            if (GameWorldBase.Instance.noteBooks._diaryNotes.Any(x => x._noteId == note._noteId))
            {
                Debug.LogError("已存在Note:" + note._noteId);
                return;
            }
            
            GameWorldBase.Instance.noteBooks._diaryNotes.Add(note);
        }

        /// <summary>
        /// Debug variant that takes the active Unity scene name and an empty loneName. The day
        /// overrides only when positive, and it is stored without the +1 that AddNewNote adds.
        /// </summary>
        public void AddNewNoteDebug(string id, int day = -1, bool activeIcon = false, bool isTop = false)
        {
            uint time = TimeService.GetGameTotalSeconds();
            int gameDay = TimeService.GetCurrentDay();
            string sceneName = SceneManager.GetActiveScene().name;
            if(day > 0)
                gameDay = day;
            var newNote = new RTD_DiaryNote(time, gameDay, sceneName,  "",id, activeIcon, isTop);
            AddNote(newNote);
            Debug.LogError("Add Test Note : " + id + " Current Count:" +
                           GameWorldBase.Instance.noteBooks._diaryNotes.Count);
        }

        /// <summary>
        /// Clears the icon and top flags on the first note with this id, and does nothing for
        /// unknown ids. The notebook must already exist.
        /// </summary>
        public void ChangeNoteStatus(string id)
        {
            var notes = GameWorldBase.Instance.noteBooks._diaryNotes;
            for(int i = 0;i < notes.Count;i++)
            {
                if (notes[i]._noteId == id)
                {
                    notes[i]._activeIcon = false;
                    notes[i]._isTop = false;
                    break;
                }
            }
        }
    }
}
