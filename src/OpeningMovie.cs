/*
 * Handles the end of the opening. Start logs an Opening_Start analytics event and listens for
 * SkipPerformance while enabled. End, called directly or by the skip event, makes sure the art
 * start and art end events were each sent once, logs Opening_End, and boots a new story game.
 */
using Undying;
using Undying.Service;
using UnityEngine;
using UnityEngine.Video;

public class OpeningMovie : MonoBehaviour
{
    [SerializeField] private DifficultySystem difficultySystem;
    
    // Start is called before the first frame update
    void Start ()
    {
        GameAnalyticsService.SendTutorialEvent("Opening_Start");
        EventService.Register("SkipPerformance", OnEvent);
    }


    void OnDisable()
    {
        EventService.UnRegister("SkipPerformance", OnEvent);
    }

    private void OnEvent(object[] args)
    {
        End();
    }

    public void End ()
    {
        if(!GameAnalyticsService.HasTutorialEventSent("Opening_ArtStart"))
        {
            GameAnalyticsService.SendTutorialEvent("Opening_ArtStart");
        }
        if(!GameAnalyticsService.HasTutorialEventSent("Opening_ArtEnd"))
        {
            GameAnalyticsService.SendTutorialEvent("Opening_ArtEnd");
        }
        GameAnalyticsService.SendTutorialEvent("Opening_End");
        GameBoot.GameNewBoot(GameModeType.Story, GameBoot.DifficultyWorldSetting, "auto", GameBoot.inheritSave);
    }
}
