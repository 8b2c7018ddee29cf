/*
 * Ticks every registered behavior tree by hand from fixed update. The Behavior Designer manager is
 * created on load and forced into Manual update mode. Drivers join or leave a shared static set
 * through RegistDriver and UnRegistDriver. While that set is being looped over, the requests go
 * into delay queues instead, and these are applied right after the loop.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using UnityEngine;
using UnityEngine.AI;
using Undying;
using Undying.GameSystem;
using Debug = UnityEngine.Debug;

namespace Undying.Systems
{
    [CreateAssetMenu(menuName = "Undying/Systems/BehaviorTreeDriveSystem")]
    public class BehaviorTreeDriveSystem : GameSystemBase
    {
        /// <summary>
        /// Static sets let any driver register without a reference to the system asset. A HashSet
        /// also ignores a driver that is registered twice.
        /// </summary>
        private static HashSet<BehaviourTreeDriver> drivers = new HashSet<BehaviourTreeDriver>();
        /// <summary>
        /// This flag is true while drivers is being looped over. Adding to or removing from a
        /// HashSet inside foreach would throw an InvalidOperationException.
        /// </summary>
        static bool iterating;
        static HashSet<BehaviourTreeDriver> delayRegistQueue = new HashSet<BehaviourTreeDriver>();
        static HashSet<BehaviourTreeDriver> delayUnregistQueue = new HashSet<BehaviourTreeDriver>();

        #region GameSystemBase
        protected override void OnLoad() {
            Behavior.CreateBehaviorManager();
            // The manager object must outlive scene loads, or the trees it ticks would lose their
            // manager.
            DontDestroyOnLoad(BehaviorManager.instance.gameObject);

            if (BehaviorManager.instance.UpdateInterval != UpdateIntervalType.Manual) {
                BehaviorManager.instance.UpdateInterval = UpdateIntervalType.Manual;
            }
        }

        protected override void OnFixedUpdate() {
            if (BehaviorManager.instance == null) {
                return;
            }
            
            // Manual mode is reasserted every step so that the manager never ticks trees on its
            // own in addition to these explicit Tick calls.
            if (BehaviorManager.instance.UpdateInterval != UpdateIntervalType.Manual) {
                BehaviorManager.instance.UpdateInterval = UpdateIntervalType.Manual;
            }

            iterating = true;
            foreach (var driver in drivers) {
                BehaviorManager.instance.Tick(driver.bh);
            }

            iterating = false;
            // Queued registrations are applied before queued removals. A driver that both
            // registered and unregistered during one loop therefore ends up removed.
            foreach (var driver in delayRegistQueue) {
                RegistDriver(driver);
            }

            delayRegistQueue.Clear();
            foreach (var driver in delayUnregistQueue) {
                UnRegistDriver(driver);
            }

            delayUnregistQueue.Clear();
        }
        #endregion

        #region GameSystemBase
        protected override void OnUnload() {
            // Only the active set is cleared here; the delay queues are left as they are.
            drivers.Clear();
        }
        #endregion

        public static void RegistDriver(BehaviourTreeDriver driver) {
            if (iterating) {
                delayRegistQueue.Add(driver);
            } else {
                drivers.Add(driver);
            }
        }

        public static void UnRegistDriver(BehaviourTreeDriver driver) {
            if (iterating) {
                delayUnregistQueue.Add(driver);
            } else {
                drivers.Remove(driver);
            }
        }
    }
}
