/*
 * Plays footstep sounds for Anling or Cody, and turns each step into a search target with hatred
 * enabled. Start picks the player by member type and creates a sound search target parented to
 * this object. A trigger hit from a collider named after the member type plays the step sound and
 * turns the target on at the foot. Update hides the target again once the two-second cooldown
 * started by that step has run out.
 */
using UnityEngine;
using Undying.GameCharacter.Player;
using Undying.Service;

namespace Undying
{
    public class FootStep_Controller : MonoBehaviour
    {

        [SerializeField] float vfx_stepHeight = 0.25f;

        [SerializeField] LayerMask mask;

        [SerializeField] MemberType memberType;
        [SerializeField] float footStepSoundRange;

        Undying.GameCharacter.Player.IPlayer _player;
        string _stepSound;

        SearchTargetController _searchTargetController;
        GameObject _vfx;
        Cooldown _searchTargetDisableCooldown;

        private void Start()
        {
            switch (memberType)
            {
                case MemberType.Anling:
                    _player = CharacterService.GetAnling();
                    break;
                case MemberType.Cody:
                    _player = CharacterService.GetCody();
                    break;
            }
            _searchTargetDisableCooldown = new(2f);
            var t = transform;
            var pos = t.position;
            _searchTargetController = GameSpawn.CreateSoundTarget_AppointSearchType(footStepSoundRange, pos, t, SearchDetectorUserType.Player);
            _searchTargetController.transform.SetParent(transform);
        }

        private void Update()
        {
            if(_searchTargetDisableCooldown.OverTime(Time.deltaTime) && _searchTargetController != null)
                _searchTargetController.gameObject.SetActive(false);
        }


        private void OnTriggerEnter(Collider other)
        {
            if (other.name != memberType.ToString())
                return;

            var stepSound = GetStepSoundType();
            // When the player cannot create sound, the search target is shut off at once and no
            // sound plays; a null player compares as null, not false, so its steps still sound.
            if (_player?.CanCreateSound == false)
            {
                if (_searchTargetController != null)
                    _searchTargetController.DisableImmediately();
                return;
            }
            
            // For member types other than Anling and Cody no step sound is ever assigned, so
            // nothing plays.
            if (string.IsNullOrEmpty(stepSound))
                return;
            
            SoundService.PlaySFX3DOneShot(GetStepSoundType(),transform.position);
            _searchTargetDisableCooldown.EnterCooldown();
            
            _searchTargetController.gameObject.SetActive(true);
            _searchTargetController.EnableHatred(true);
            _searchTargetController.transform.position = transform.position;
        }

        string GetStepSoundType()
        {
            switch (memberType)
            {
                case MemberType.Anling:
                    _stepSound = SoundService.GetAnlingStepSound();
                    break;
                case MemberType.Cody:
                    _stepSound = SoundService.GetCodyStepSound();
                    break;
            }
            return _stepSound;
        }
    }
}
