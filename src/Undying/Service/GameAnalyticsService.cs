using System;
using UnityEngine;

namespace Undying.Service
{
    /// <summary>
    /// Game analytics events; the analytics processor assigns the *Impl delegates. Tutorial
    /// events are sent once per player: the sent ones are remembered in the player's settings.
    /// </summary>
    public static class GameAnalyticsService
    {
        private const string TutorialKeyPrefix = "GA_Tutorial_";

        public static Action<string> SendDesignEventImpl;
        public static Action<string, float> SendDesignEventParaImpl;

        public static void SendDesignEvent(string eventContent)
        {
            SendDesignEventImpl?.Invoke(eventContent);
        }

        public static void SendDesignEvent(string eventContent, float eventPara)
        {
            SendDesignEventParaImpl?.Invoke(eventContent, eventPara);
        }

        public static bool HasTutorialEventSent(string eventKey)
        {
            return PlayerPrefs.GetInt(TutorialKeyPrefix + eventKey, 0) == 1;
        }

        /// <summary>
        /// Sends the tutorial step as a design event and marks it sent.
        /// </summary>
        public static void SendTutorialEvent(string eventKey)
        {
            SendDesignEvent("Tutorial:" + eventKey);
            PlayerPrefs.SetInt(TutorialKeyPrefix + eventKey, 1);
        }
    }
}
