/*
 * When the main player's entity enters this trigger, it calls the linked area's TriggerArea with
 * _isRedLine, so a red line turns Field threat detection on and any other line turns it off.
 */
using UnityEngine;

namespace Undying
{
    public class NPCThreatenAreaLineBehaviour : MonoBehaviour
    {
        [SerializeField] private bool _isRedLine;
        [SerializeField] private NPCThreatenAreaBehaviour _threatArea;

        private void OnTriggerEnter(Collider other) {
            if (Service.CharacterService.GetMainPlayer() == null) {
                return;
            }
            if(other.gameObject == Service.CharacterService.GetMainPlayer().Entity) {
                this._threatArea.TriggerArea(this._isRedLine);
            }
        }
    }
}
