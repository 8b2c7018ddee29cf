/*
 * Fires a named event on the EventBus, and on a BehaviorTree on the same object if there is one,
 * when a collider enters this trigger. The collider must be on one of triggerLayers and, when
 * targetTag is set, carry that tag. With once set, the first accepted hit blocks all later ones.
 */
using BehaviorDesigner.Runtime;
using Undying.EventBus;
using UnityAtomsCustom;
using UnityEngine;

namespace Undying
{
    public class TouchTrigger : MonoBehaviour
    {
        [SerializeField] private StringConstant triggerTag;
        [SerializeField] private LayerMask triggerLayers;
        [SerializeField] private string targetTag;
        [SerializeField] private bool once;

        [Header("Debug")] [SerializeField] private bool triggered;
        [SerializeField] private bool debug;

        private BehaviorTree behaviorTree;


        void Start()
        {
            behaviorTree = this.GetComponent<BehaviorTree>();

            Rigidbody rb;
            // Trigger messages need a Rigidbody on one of the two objects. A kinematic one is
            // added when missing, so physics does not move this object.
            if (!this.TryGetComponent<Rigidbody>(out rb))
            {
                var addedRigidbody = this.gameObject.AddComponent<Rigidbody>();
                addedRigidbody.isKinematic = true;
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (once && triggered)
            {
                return;
            }

            // Mask test: a collider on layer 8 passes only if bit 1 << 8 = 256 is set in
            // triggerLayers. A null triggerTag rejects every hit.
            if (triggerTag != null && (1 << other.gameObject.layer & triggerLayers.value) > 0)
            {
                if (!string.IsNullOrEmpty(targetTag))
                {
                    if (!other.gameObject.CompareTag(targetTag))
                    {
                        return;
                    }
                }

                // Set before the events are sent; it is serialized, so it can be inspected in the
                // editor.
                triggered = true;

                EventBusSystem.Instance.Trigger(triggerTag.Value);

                if (behaviorTree != null)
                {
                    behaviorTree.SendEvent(triggerTag.Value);
                }

                if (debug)
                {
                    Debug.LogError("[Trigger] " + triggerTag.Value);
                }
            }
        }
    }
}
