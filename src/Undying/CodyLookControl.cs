/*
 * Drives an external look state graph during gameplay. Each physics step it checks whether Cody
 * may look at Anling and fires Bolt custom events to switch between normal and look. SyncState
 * records which state the graph is in.
 */
using UnityEngine;
using Undying.GameCharacter;
using Undying.Service;

namespace Undying
{
    [Ludiq.RenamedFrom("CodyLookControl")]
    public class CodyLookControl : MonoBehaviour
    {
        [SerializeField]
        private Transform anlingHeadProxy;

        private LookState _lookState;

        /// <summary>
        /// FixedUpdate picks its branch only from this stored value, so it acts on a stale state
        /// until the graph calls back here.
        /// </summary>
        public void SyncState(LookState lookState)
        {
            _lookState = lookState;
        }

        private void FixedUpdate()
        {
            if (GameStateService.CurrentGameState != GameState.GamePlaying)
                return;

            // This is computed once per step and shared by both branches.
            var canCodyLookAtAnling = CheckCodyCanLookAnling();

            switch (_lookState)
            {
                case LookState.Normal:
                    if (AnlingService.IsLookingAtCody && canCodyLookAtAnling)
                    {
                        Bolt.CustomEvent.Trigger(gameObject, "NormalToLook");
                    }

                    break;
                case LookState.Look:

                    // While looking, the proxy follows Anling every fixed step, placed 1.5 units
                    // above AnlingService.Position on y.
                    anlingHeadProxy.position = AnlingService.Position + new Vector3(0, 1.5f, 0);

                    // Look mode ends as soon as either condition of the entry test fails.
                    if (!canCodyLookAtAnling || !AnlingService.IsLookingAtCody)
                    {
                        Bolt.CustomEvent.Trigger(gameObject, "LookToNormal");
                    }

                    break;
            }
        }

        private bool CheckCodyCanLookAnling()
        {
            var isNormalOperation = CodyService.IsIdle || CodyService.IsFollow || CodyService.IsCrafting;
            // The cast compares the enum's integer value; for example, 2 counts as sick, while 0
            // and 1 do not.
            var isMotherSick = (int)MotherStateService.GetMotherState() > 1;
            var isSitOnSofaAndIdle = CodyService.IsSitOnSofa;
            var isInActing = isMotherSick && isNormalOperation;
            // Sitting on the sofa allows looking on its own; otherwise the mother must be sick
            // while Cody idles, follows or crafts.
            return isInActing || isSitOnSofaAndIdle;
        }
    }
}
