/*
 * Attaches this object to the main player once one exists, 6.8 units above it, and then stops.
 */
using Undying;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using UnityEngine;
using UnityAtoms.BaseAtoms;
using UnityEngine.Events;
using Service = Undying.Service;

public class SpotLightFollowPlayer : MonoBehaviour
{
    private IMainPlayer player;
    private bool following;
    void Update()
    {
        if (player == null)
        {
            player = Service.CharacterService.GetMainPlayer();
        }
        if (player != null && !following)
        {
            transform.SetParent(player.GetTransform());
            transform.localPosition = new Vector3(0,6.8f,0);
            // Set after parenting so later frames don't reset the local position.
            following = true;
        }
    }
}
