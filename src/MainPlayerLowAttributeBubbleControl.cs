/*
 * During Play, shows the main player's low-attribute bubble talk when the player is low, then
 * blocks it for 15 seconds of fixed-step time. The cooldown does not count down outside Play, so
 * paused time does not shorten it.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

public class MainPlayerLowAttributeBubbleControl : MonoBehaviour
{
    private float _cooldownTimer;

    private void FixedUpdate()
    {
        if (Undying.Service.GameStateService.CurrentGameState != Undying.Service.GameState.Play)
        {
            return;
        }

        if(_cooldownTimer > 0)
        {
            _cooldownTimer -= Time.fixedDeltaTime;
        }

        if (_cooldownTimer <= 0 && Undying.Service.CharacterService.MainPlayerIsLowAttribute)
        {
            Undying.DialogueService.CallMainPlayerLowAttBubbleTalk();
            _cooldownTimer = 15;
        }
    }
}
