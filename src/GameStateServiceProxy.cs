/*
 * Starts a new story-mode game from a component by creating a world with the boot difficulty
 * setting and then switching, through the loading screen, to the "AnLing_House_L1" level.
 */
using Undying.Service;
using UnityEngine;

public class GameStateServiceProxy : MonoBehaviour
{
    [SerializeField] private Undying.DifficultySystem difficultySystem;
    
    public void NewGame()
    {
        WorldService.CreateNewWorld(Undying.GameModeType.StoryMode,
            Undying.GameBoot.DifficultyWorldSetting, null);
        LoadingScreenService.EnterLoadingSwitchLevel("AnLing_House_L1", 0f);
    }
}
