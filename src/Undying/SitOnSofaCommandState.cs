/*
 * Marks Cody as staying home while the sofa command runs, then clears the flag on exit and
 * refreshes the inventory slot count.
 */
using Undying.GameCharacter;
using Undying.HFSM;
using Undying.Service;

namespace Undying
{
    public class SitOnSofaCommandState : StateMachineStateBehaviour
    {
        private SmallSofaBehaviour _sofa;

        protected override void OnStateEnter(StateBase<string> state)
        {
            CodyService.StayHome = true;
        }
        
        protected override void OnStateExit(StateBase<string> state)
        {
            CodyService.StayHome = false;
            InventoryService.RefreshInventorySlotCount();
        }

        public void Setup(SmallSofaBehaviour sofa)
        {
            _sofa = sofa;
        }
    }
}
