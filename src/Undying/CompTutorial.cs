/*
 * Steps a tutorial forward through HUD_Tutorial states. TryStartTutorial only moves to later
 * states and shows their prompt. While the HUD is shown, Update ends EquipWeapon once the main
 * player's right hand holds a specific item, and then enables _col. Staying in that trigger then
 * switches to ReadyAtk and shows its prompt to the main player. Once _destroyActor is inactive,
 * the prompt closes and this object disables itself.
 */
using Undying.GameCharacter;
using DG.Tweening;
using UnityEngine;

namespace Undying
{
    public class CompTutorial : MonoBehaviour
    {
        public HUD_Tutorial.TutorialType _currentState;

        [SerializeField] private GameObject _destroyActor;
        [SerializeField] private Collider _col;

        [SerializeField] private LayerMask triggerLayers;

        private void OnTriggerStay(Collider other)
        {
            // Layer mask test: an object on layer 8 passes only if bit 1<<8 = 256 is set in
            // triggerLayers.
            if (((1 << other.gameObject.layer) & triggerLayers.value) > 0)
            {
                // Both states are accepted, so the check keeps passing while in ReadyAtk. The
                // prompt reopens only when hidden and only for the main player.
                if (_currentState == HUD_Tutorial.TutorialType.EquipWeaponEnd || _currentState == HUD_Tutorial.TutorialType.ReadyAtk)
                {
                    _currentState = HUD_Tutorial.TutorialType.ReadyAtk;

                    if (!HUD_Tutorial.Instance.IsShow && other.gameObject.TryGetComponent(out IMainPlayer _))
                    {
                        HUD_Tutorial.Instance.Show(_currentState);
                    }
                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            // During EquipWeapon, leaving the trigger does not close the prompt.
            if (_currentState == HUD_Tutorial.TutorialType.EquipWeapon)
            {
                return;
            }

            if (((1 << other.gameObject.layer) & triggerLayers.value) > 0)
            {
                HUD_Tutorial.Instance.Close();
            }
        }

        public void TryStartTutorial(HUD_Tutorial.TutorialType _type)
        {
            // Compares enum values, so a later tutorial step can never be replaced by an earlier
            // one.
            if (_type > _currentState)
            {
                _currentState = _type;
                HUD_Tutorial.Instance.Show(_type);
            }
        }

        private void Update()
        {
            if (HUD_Tutorial.Instance == null)
            {
                return;
            }

            if (!HUD_Tutorial.Instance.IsShow)
            {
                return;
            }

            switch (_currentState)
            {
                case HUD_Tutorial.TutorialType.EquipWeapon:
                    {
                        // Checked every frame while the prompt is shown.
                        if(Service.CharacterService.GetMainPlayer().GetEquipment(EquipmentSlotType.RightHand).ItemId == "Item_Weapon_Melee_Baseball_Bat_T01")
                        {
                            _currentState = HUD_Tutorial.TutorialType.EquipWeaponEnd;
                            HUD_Tutorial.Instance.Close();
                            _col.enabled = true;
                            return;
                        }

                        break;
                    }
                case HUD_Tutorial.TutorialType.ReadyAtk:
                    {
                        if (!_destroyActor.activeSelf)
                        {
                            HUD_Tutorial.Instance.Close();
                            gameObject.SetActive(false);
                        }

                        break;
                    }
            }
        }
    }
}
