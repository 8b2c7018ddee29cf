/*
 * Timeline clip behaviour that enables a melee weapon's hit box while the clip runs. Play starts
 * the attack and enables the hit box, pause ends the attack and disables it, and nothing happens
 * outside play mode.
 */
using UnityEngine.Playables;

namespace Undying
{
    public class HitBoxActiveBehaviour : AttackPlayableBehaviour
    {
        private MeleeWeaponBehaviour _weapon;

        public override void OnGraphStart(Playable playable) { }
        public override void OnGraphStop(Playable playable) { }

        public override void OnBehaviourPlay(Playable playable, FrameData info) {
            if (!UnityEngine.Application.isPlaying) {
                return;
            }

            // Fallback for when the asset found no weapon. AttackUnit must already be set here. If
            // the unit's weapon is not a melee weapon, _weapon stays null and both weapon calls
            // are skipped.
            if (_weapon == null) {
                _weapon = AttackUnit.WeaponBehaviour as MeleeWeaponBehaviour;
            }

            if (_weapon != null) {
                _weapon.AttackStartAndEnableHitBox();
            }
        }

        public override void OnBehaviourPause(Playable playable, FrameData info) {
            if (!UnityEngine.Application.isPlaying) {
                return;
            }

            if (_weapon != null) {
                _weapon.AttackEndAndDisableHitBox();
            }
        }
        public override void PrepareFrame(Playable playable, FrameData info) { }
        
        public void SetWeapon(MeleeWeaponBehaviour weapon)
        {
            this._weapon = weapon;
        }
    }
}
