/*
 * When this menu entry gets UI selection, it writes its game name into the arcade dialog, whose
 * OnSubmit switches on it, and plays the select sound.
 */
using Undying;
using UnityEngine;
using UnityEngine.EventSystems;
using Service = Undying.Service;

public class ArcadeGameItem : MonoBehaviour, ISelectHandler
{
    [SerializeField]
    public Dialog_RabbitApocalypse.MiniGameName _gameName;
    
    [SerializeField]
    Dialog_Arcade arcade;

    public void OnSelect(BaseEventData data)
    {
        arcade.currentGameName = _gameName;

        Service.SoundService.PlaySFX2D("event:/SFXV2/Minigame/Select");
    }
}
