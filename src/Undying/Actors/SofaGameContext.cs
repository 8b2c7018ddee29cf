using System;
using UnityEngine;

using Cysharp.Threading.Tasks;
using System.Threading;
using Undying.GameCharacter;
using Undying.Service;

namespace Undying.Actors
{
    /// <summary>
    /// Runs one sofa session: hides the player, awaits the cutscene and mini-game, then restores
    /// the player and shows the finish bubble.
    /// </summary>
    public class SofaGameContext
    {
        private IMainPlayer MainPlayer { get; set; }
        private IPartner Partner { get; set; }

        public SofaGameContext(IMainPlayer mainPlayer, IPartner partner)
        {
            MainPlayer = mainPlayer;
            Partner = partner;
        }

        public async UniTask PlayWithPartnerOnSofaAsync(GameObject sofaObj, SofaGameBase game, CancellationToken token)
        {
            SofaBehaviour sofa = sofaObj.GetComponent<SofaBehaviour>();
            CharacterService.HidePlayer();
            // If the token is cancelled, PlayPerformance returns early, having undone any HUD lock
            // and movie mode it set, and ShowPlayer and OnPlayed below still run.
            await sofa.PlayPerformance(game, MainPlayer, Partner, token);
            CharacterService.ShowPlayer();
            sofa.OnPlayed(game);
        }
    }
}
