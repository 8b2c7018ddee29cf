/*
 * Initializes GameAnalytics when this component wakes and routes GameAnalyticsService's
 * design-event calls to the SDK. It sends a launch event on Start and reports each UseFood trigger
 * as a design event until the component is destroyed.
 */
using GameAnalyticsSDK;
using Undying.Service;
using UnityEngine;

namespace Undying.GameAnalytics
{
    public class GameAnalyticsProcessor : MonoBehaviour
    {
        private static GameAnalyticsProcessor _instance;

        public static GameAnalyticsProcessor Instance
        {
            get
            {
                return _instance;
            }
        }

        private void Awake()
        {
            _instance = this;

            GameAnalyticsSDK.GameAnalytics.Initialize();

            // Bound before Start sends the launch event through the service.
            GameAnalyticsService.SendDesignEventImpl = SendDesignEvent;
            GameAnalyticsService.SendDesignEventParaImpl = SendDesignEvent;
        }

        private void Start()
        {
            GameAnalyticsService.SendDesignEvent("Application:Launch");
            
            RegistryEvent();
        }
        
        private void OnDestroy()
        {
            EventService.UnRegister("UseFood",OnUseItem);
        }

        private void RegistryEvent()
        {
            EventService.Register("UseFood",OnUseItem);
        }

        /// <summary>
        /// Expects at least two arguments, item id then operation; non-string values become null.
        /// Example: ("i1", "eat") sends "UseItem_Consume:eat:i1".
        /// </summary>
        private void OnUseItem(object[] args)
        {
            var itemId = args[0] as string;
            var opr = args[1] as string;

            GameAnalyticsService.SendDesignEvent($"{"UseItem_Consume"}:{opr}:{itemId}");
        }
        
        private void SendDesignEvent(string eventContent)
        {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent(eventContent);
        }

        private void SendDesignEvent(string eventContent, float eventPara)
        {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent(eventContent, eventPara);
        }
    }
}
