/*
 * Switches Field-type threat detection on the NPC named by the scene mark: on while the main
 * player's entity is inside this trigger, and off when it leaves. TriggerArea is also called by
 * NPCThreatenAreaLineBehaviour. Only NPCControllerNormalAI NPCs are affected.
 */
using UnityEngine;

namespace Undying
{
    // NPCThreatenAreaBehaviour
    public class NPCThreatenAreaBehaviour : MonoBehaviour
    {
        [SerializeField] private SceneNPCMark _npcMark;

        private string _npcId {
            get {
                return _npcMark._npcId;
            }
        }

        public void OnTriggerEnter(Collider other) {
            if (Service.CharacterService.GetMainPlayer() == null) {
                return;
            }
            // Compares game objects, so a collider on a child of the player's Entity does not
            // count.
            if(other.gameObject == Service.CharacterService.GetMainPlayer().Entity) {
                this.TriggerArea(true);
            }
        }

        public void OnTriggerExit(Collider other) {
            if (Service.CharacterService.GetMainPlayer() == null) {
                return;
            }
            if (other.gameObject == Service.CharacterService.GetMainPlayer().Entity) {
                this.TriggerArea(false);
            }
        }

        public void TriggerArea(bool enter) {
            var controller = this.GetNpc() as NPCControllerNormalAI;
            if(controller != null) {
                controller.EnableThreatenDetect(enter, NPCThreatenType.Field);
            }
        }

        private NPCController GetNpc() {
            return NPCSystem.instance.GetNPCController(this._npcId);
        }
    }
}
