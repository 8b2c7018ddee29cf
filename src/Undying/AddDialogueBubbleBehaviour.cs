/*
 * Exposes a NpcDialogueBubbleBehaviour reference, assigned in the inspector, through a read-only
 * property for other components.
 */
using UnityEngine;

namespace Undying {
  public class AddDialogueBubbleBehaviour : MonoBehaviour {
    [SerializeField] NpcDialogueBubbleBehaviour behaviour;
    public NpcDialogueBubbleBehaviour Behaviour {
      get {
        return behaviour;
      }
    }
  }
}
