/*
 * Holds an inspector-assigned array of external behavior trees and exposes it read-only through
 * AITrees.
 */
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace Undying
{
    public class NPCBehaviorTreeOverride : MonoBehaviour
    {
        [SerializeField] private ExternalBehaviorTree[] aiTrees;

        public ExternalBehaviorTree[] AITrees {
            get {
                return aiTrees;
            }
        }
    }
}
