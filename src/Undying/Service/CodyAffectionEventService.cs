using System;

namespace Undying.Service
{
    /// <summary>
    /// Cody's affection events; the affection event system assigns the *Impl delegates.
    /// </summary>
    public static class CodyAffectionEventService
    {
        public static Action<CodyAffectionEventName, bool> CallAffectionEventImpl;
        public static Action<string> CallKillBadNpcEventImpl;
        public static Action<float, CodyChangeAffectionInformType> ChangeCodyAffectionImpl;
        public static Func<int> GetAffectionEventOptionReduceCountImpl;

        public static void CallKillBadNpcEvent(string npcId)
        {
            CallKillBadNpcEventImpl?.Invoke(npcId);
        }

        public static void ChangeCodyAffection(float delta, CodyChangeAffectionInformType type)
        {
            ChangeCodyAffectionImpl?.Invoke(delta, type);
        }

        public static int GetAffectionEventOptionReduceCount()
        {
            return GetAffectionEventOptionReduceCountImpl();
        }

        /// <summary>
        /// Raises one of Cody's affection events; ignoreQuest lets it happen whatever the quest
        /// state.
        /// </summary>
        public static void CallCodyAffectionEvent(CodyAffectionEventName eventName, bool ignoreQuest = false)
        {
            CallAffectionEventImpl?.Invoke(eventName, ignoreQuest);
        }
    }
}
