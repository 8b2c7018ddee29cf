/*
 * Timeline clip behaviour that holds the attack unit's cancel window open while the clip runs.
 * Play opens the window if a unit is already set. If the unit is assigned after Play, ProcessFrame
 * opens it on the first frame the unit exists. Pause closes it.
 */
using UnityEngine.Playables;

namespace Undying
{
    public class AttackCancelWindowBehaviour : AttackPlayableBehaviour
    {
        private bool opened;

        public override void OnGraphStart(Playable playable) { }
        public override void OnGraphStop(Playable playable) { }

        public override void OnBehaviourPlay(Playable playable, FrameData info) {
            if (AttackUnit != null) {
                opened = true;
                AttackUnit.SetCancelWindow(true);
            }
        }

        public override void OnBehaviourPause(Playable playable, FrameData info) {
            if (AttackUnit != null) {
                AttackUnit.SetCancelWindow(false);
            }
        }

        public override void PrepareFrame(Playable playable, FrameData info) { }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData) {
            base.ProcessFrame(playable, info, playerData);

            if (opened || AttackUnit == null) {
                return;
            }

            opened = true;
            AttackUnit.SetCancelWindow(true);
        }
    }
}
