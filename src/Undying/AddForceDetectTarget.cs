/*
 * Holds an array of GameObjects assigned in the inspector and exposes it read-only through
 * Targets.
 */
using UnityEngine;

namespace Undying {
  public class AddForceDetectTarget : MonoBehaviour {
    [SerializeField] GameObject[] targets;
    public GameObject[] Targets => targets;
  }
}
