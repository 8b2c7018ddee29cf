/*
 * While the game is in the InGame state and the partner player exists and is neither dying nor
 * dead, asks the UI service for the partner status bubble with false, then waits 15 seconds of
 * fixed-step time before asking again.
 */
namespace Undying
{
    using Undying.Service;
    using UnityEngine;

    public class CodyLowAttributeBubbleControl : MonoBehaviour
    {
        private float cooldown;

        private void FixedUpdate()
        {
            if (GameStateService.CurrentGameState != GameState.InGame)
            {
                return;//游戏未开始
            }

            var cody = CharacterService.GetPartnerPlayer();
            
            if (cody == null || cody.IsDying || cody.Dead)
            {
                return;
            }
            
            if (this.cooldown > 0f)
            {
                this.cooldown -= Time.fixedDeltaTime;
            }
            // cooldown starts at 0, so the first eligible FixedUpdate shows the bubble at once.
            // The countdown pauses while the game is not InGame or the partner is dying or dead.
            if (this.cooldown <= 0f)
            {
                UIService.ShowCodyStatusBubble(false);
                this.cooldown = 15f;
            }
        }
    }
}
