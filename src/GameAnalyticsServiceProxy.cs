/*
 * Forwards tutorial event strings from a component instance to the static GameAnalyticsService.
 */
using Undying.Service;
using UnityEngine;

public class GameAnalyticsServiceProxy : MonoBehaviour
{
    public void SendTutorialEvent(string eventString)
    {
        GameAnalyticsService.SendTutorialEvent(eventString);
    }
}
