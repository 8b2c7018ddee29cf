using System;

namespace Undying.Service
{
    /// <summary>
    /// Characters' outlook (costumes); the outlook system assigns the *Impl delegates.
    /// </summary>
    public static class CharacterOutLookService
    {
        public static Action<string> ChangeHeadSetStateImpl;
        public static Func<string, bool> CheckHeadSetEnableImpl;

        /// <summary>
        /// Puts on the head set if it is enabled.
        /// </summary>
        public static void TryChangeHeadSetState(string headSetId)
        {
            ChangeHeadSetStateImpl?.Invoke(headSetId);
        }

        /// <summary>
        /// Tells the game that the head set changed.
        /// </summary>
        public static void TriggerChangeHeadSetEvent(string headSetId)
        {
            EventService.Trigger("HeadSetChanged", headSetId);
        }
    }
}
