/*
 * When Setup is called, forwards one conversation interact option assigned in the inspector to the
 * given NPCController, which adds it to that NPC.
 */
using UnityEngine;

namespace Undying {
public class AddNpcConversationInteract : MonoBehaviour {
  [SerializeField] ConfigurableConversationInteractOption interactOptions;
  public void Setup(NPCController npcController) {
    npcController.AddConfigurableConversationInteractOption(interactOptions);
  }
}
}
