using System;
using System.Collections.Generic;

namespace Undying
{
    /// <summary>
    /// The notebook's saved diary notes, in the order they were written.
    /// </summary>
    [Serializable]
    public class RTD_NoteBooks
    {
        public List<RTD_DiaryNote> _diaryNotes = new List<RTD_DiaryNote>();
    }
}
