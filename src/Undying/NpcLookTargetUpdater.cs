/*
 * Every frame, moves lookTarget to the main player's position raised 1.5 units on Y, so it tracks
 * a point above the player.
 */
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class NpcLookTargetUpdater : MonoBehaviour
    {
        [SerializeField] private Transform lookTarget;
        
        private void Update()
        {
            var playerPosition = CharacterService.MainPlayerPosition;
            
            lookTarget.position = playerPosition + new Vector3(0, 1.5f, 0);
        }
    }
}
