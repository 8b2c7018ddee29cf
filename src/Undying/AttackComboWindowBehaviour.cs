/*
 * Timeline clip behaviour that opens the attack unit's combo input window, naming the follow-up
 * attack, while the clip plays, and closes the window when the clip pauses. Every callback returns
 * early outside play mode, so scrubbing in the editor never touches a unit.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Undying
{
    public class AttackComboWindowBehaviour : AttackPlayableBehaviour
    {
        /// <summary>
        /// Copied in by AttackComboWindowAsset when the playable is created, and passed unchanged
        /// to the unit.
        /// </summary>
        public string nextAttackId;
        private bool opened = false;

        public override void OnGraphStart(Playable playable) { }
        public override void OnGraphStop(Playable playable) { }

        public override void OnBehaviourPlay(Playable playable, FrameData info) {
            if (!Application.isPlaying) {
                return;
            }

            if (AttackUnit != null) {
                opened = true;
                AttackUnit.SetComboWindowOpen(this.nextAttackId);
            }
        }

        public override void OnBehaviourPause(Playable playable, FrameData info) {
            if (!Application.isPlaying) {
                return;
            }
            
            if (AttackUnit == null) {
                return;
            }

            AttackUnit.SetComboWindowClose();
            // Clearing the flag lets a replay of the clip reopen the window through
            // OnBehaviourPlay or PrepareFrame.
            opened = false;
        }

        public override void PrepareFrame(Playable playable, FrameData info) {
            if (!Application.isPlaying) {
                return;
            }
            
            if (opened) {
                return;
            }

            // A unit assigned after OnBehaviourPlay opens the window on the first frame it exists.
            if (AttackUnit == null) {
                return;
            }

            opened = true;
            AttackUnit.SetComboWindowOpen(this.nextAttackId);
        }
    }
}
