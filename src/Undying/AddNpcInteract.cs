/*
 * Returns the assigned interact target. A prefab asset belongs to no loaded scene, so its scene
 * name is null, and a fresh instance is created. Scene objects are returned as they are.
 */
using UnityEngine;

namespace Undying {
  public class AddNpcInteract : MonoBehaviour {
    [SerializeField] GameObject interactTarget;

    public GameObject GetInteractTarget() {
      if (interactTarget.gameObject.scene.name == null) {
        return Instantiate(interactTarget);
      }
      return interactTarget;
    }
  }
}
