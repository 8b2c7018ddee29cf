using System;

namespace Undying
{
    /// <summary>
    /// A note of the notebook, kept in the world's save: when and where it was written.
    /// </summary>
    [Serializable]
    public class RTD_DiaryNote
    {
        public uint _sec;
        public uint _day;
        public string _sceneName;
        public string _loneName;
        public string _noteId;
        public bool _activeIcon;
        public bool _isTop;

        public RTD_DiaryNote(uint sec, int day, string sceneName, string loneName, string noteId, bool activeIcon, bool isTop)
        {
            _sec = sec;
            _day = (uint)day;
            _sceneName = sceneName;
            _loneName = loneName;
            _noteId = noteId;
            _activeIcon = activeIcon;
            _isTop = isTop;
        }
    }
}
