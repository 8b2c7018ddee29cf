using System;
using Undying.GameCharacter;

namespace Undying.Service
{
    /// <summary>
    /// Quick-time events; the QTE system assigns the *Impl delegates.
    /// </summary>
    public static class QTEService
    {
        public static Action<int> AddQTECountImpl;
        public static Func<QTEState> CheckQteStateImpl;
        public static Action HideQTEImpl;
        public static Action ShowQTEImpl;
        public static Action<float, ICharacter, float, QTEType> StartQTEBeatImpl;
        public static Action StopQteImpl;

        public static void AddQTECount(int count)
        {
            AddQTECountImpl?.Invoke(count);
        }

        public static QTEState CheckQteState()
        {
            return CheckQteStateImpl();
        }

        public static void StartQTEBeat(float time, ICharacter user, float targetValue, QTEType qteType = QTEType.Zombie)
        {
            StartQTEBeatImpl?.Invoke(time, user, targetValue, qteType);
        }

        public static void StopQte()
        {
            StopQteImpl?.Invoke();
        }

        /// <summary>
        /// Shows the quick-time event's HUD again, when the game view comes back.
        /// </summary>
        public static void QTEAcive()
        {
            ShowQTEImpl?.Invoke();
        }

        /// <summary>
        /// Hides the quick-time event's HUD while another view covers the game.
        /// </summary>
        public static void QTEInActive()
        {
            HideQTEImpl?.Invoke();
        }
    }
}
