/*
 * Keeps Cody seated on a small sofa. While the state is active, navigation is off and the sofa is
 * marked occupied, and the state allows exit only after a fixed span of game time.
 */
using Undying.Service;
using UnityEngine;
using UnityEngine.Playables;

namespace Undying
{
    public class SitState : GeneralState
    {
        [SerializeField]
        private ObstacleAvoidanceAgent avoidanceAgent;
        [SerializeField]
        private TimelineAnimationPlayerV2 animationPlayer;
        [SerializeField]
        private PlayableDirector[] specialAnimDirectors;
        
        private uint sitStartTimeStamp;

        private SmallSofaBehaviour _sofa;
        protected override bool NeedExitTime => true;

        protected override void OnStateEnter(HFSM.StateBase<string> state)
        {
            base.OnStateEnter(state);
            sitStartTimeStamp = TimeService.GetGameTotalSeconds();
            // Disabled while Cody is seated; exit turns it back on.
            avoidanceAgent.NativeAgent.enabled = false;
            _sofa.CodyOnSofa = true;
        }

        protected override void OnStateExit(HFSM.StateBase<string> state)
        {
            base.OnStateExit(state);
            avoidanceAgent.NativeAgent.enabled = true;
            _sofa.CodyOnSofa = false;
        }
        
        protected override bool CanExit(HFSM.StateBase<string> state)
        {
            // Exit needs strictly more than 3600 game seconds: seated at 7200, the state may leave
            // from 10801 on. The automatic get-off event fires each time this returns true.
            if (TimeService.GetGameTotalSeconds() - sitStartTimeStamp > 3600)
            {
                EventService.Trigger("CodySmallSofa", "CodySmallSofa", "AutoGetOff");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Must run before entry, since both enter and exit write to the sofa.
        /// </summary>
        public void Setup(SmallSofaBehaviour sofa)
        {
            _sofa = sofa;
        }
    }
}
