/*
 * Hands the ticking of this object's BehaviorTree to BehaviorTreeDriveSystem while the object is
 * enabled. With dontUseGlobalUpdater set, it instead ticks the tree itself from Update through
 * BehaviorManager.
 */
using BehaviorDesigner.Runtime;
using Undying.Systems;
using UnityEngine;

namespace Undying
{
    [RequireComponent(typeof(BehaviorTree))]
    public class BehaviourTreeDriver : MonoBehaviour
    {
        [SerializeField]
        private bool dontUseGlobalUpdater = false;
        public BehaviorTree bh;

        void Awake()
        {
            // Awake runs before OnEnable, so bh is set before the first registration.
            bh = GetComponent<BehaviorTree>();
        }

        void OnEnable()
        {
            if (dontUseGlobalUpdater)
            {
                return;
            }

            if (bh != null)
            {
                BehaviorTreeDriveSystem.RegistDriver(this);
            }
        }

        void OnDisable()
        {
            if (dontUseGlobalUpdater)
            {
                return;
            }

            if (bh != null)
            {
                BehaviorTreeDriveSystem.UnRegistDriver(this);
            }
        }

        void Update()
        {
            // Only the self-driven mode ticks here; registered drivers are left to the global
            // system.
            if (dontUseGlobalUpdater && BehaviorManager.instance != null)
            {
                BehaviorManager.instance.Tick(bh);
            }
        }
    }
}
