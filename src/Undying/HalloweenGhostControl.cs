/*
 * Keeps a Halloween ghost following the player while the player has the "HalloweenGhost" buff,
 * outside dream levels and outside performances. Each physics step re-evaluates that condition. It
 * spawns the ghost when the condition starts to hold and destroys it when the condition stops
 * holding.
 */
using Undying.GameCharacter.Player;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying
{
    public class HalloweenGhostControl : MonoBehaviour
    {
        [SerializeField]
        private GameObject player;

        [SerializeField]
        private GameObject halloweenGhostPrefab;
        
        private IPlayer _player;

        private GameObject _halloweenGhost;

        private void Start()
        {
            if (player)
            {
                // _player stays null when no player object is assigned. FixedUpdate then does
                // nothing.
                _player = player.GetComponent<IPlayer>();
            }
        }

        private void FixedUpdate()
        {
            if (_player == null)
                return;

            var check = !Service.LevelService.CheckInDream() &&
                        !Service.PerformanceService.InPerformance &&
                        _player.HasBuff("HalloweenGhost");

            // Unity's null check also treats a ghost destroyed elsewhere as missing, so it is
            // respawned on the next step.
            if (check && !_halloweenGhost)
            {
                // The ghost is parented beside the player and keeps its world placement, then is
                // told to follow the player's transform.
                _halloweenGhost = Object.Instantiate(halloweenGhostPrefab, player.transform.parent, true);
                _halloweenGhost.GetComponent<HalloweenGhostBehaviour>().SetFollowTarget(player.transform);
            }
            else if(!check && _halloweenGhost)
            {
                Object.Destroy(_halloweenGhost);
                _halloweenGhost = null;
            }
        }
    }
}
