/*
 * Runs a command with a camera zoom and, when Setup gave a valid knife item, a temporary knife.
 * Entry pushes a zoom-in effect. With a valid knife it also creates the knife, binds it to the
 * item, starts its attack, binds it to the push timeline and sets its hurt level to 4. Each tick
 * holds the zoom and shows the knife; exit ends the zoom, ends the attack and destroys the knife.
 */
using Ludiq;
using Undying.HFSM;
using Undying.Inventory;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class HelpPartnerCommandState : StateMachineStateBehaviour
    {
        [SerializeField]
        private GameObject mainCharacter;

        [SerializeField]
        private GameObject knifePushTimeline;

        private IPlayerControlledMainCharacter _mainPlayer;
        private ZoomInEffect _zoomInEffect;
        private ItemReference _knifeItemRef;
        private ItemBoundWeaponBehaviour _tempWeapon;

        public void Setup(ItemReference knifeItemRef)
        {
            _knifeItemRef = knifeItemRef;
        }
        
        private void Start()
        {
            _mainPlayer = mainCharacter.GetComponent<IPlayerControlledMainCharacter>();
        }

        protected override void OnStateEnter(StateBase<string> state)
        {
            base.OnStateEnter(state);
            _zoomInEffect = CameraGameSystem.Instance.PushZoomInEffect();
            // 999 keeps the effect alive; OnLogic rewrites it every tick and OnStateExit sets it
            // to 0 to end it.
            _zoomInEffect.remainTime = 999f;

            if (_knifeItemRef.IsValid())
            {
                var childTempThrowableWeapon = _mainPlayer.CreateTempWeapon("Item_Weapon_Melee_Knife_T01");
                childTempThrowableWeapon.name = "TempKnifeUsedByHelpPartnerCommandState";
                _tempWeapon = childTempThrowableWeapon.GetComponent<ItemBoundWeaponBehaviour>();
                _tempWeapon.Bind(_knifeItemRef);
                _tempWeapon.AttackStart();
                AnlingService.BindWeaponToAttackTimeline(_tempWeapon, knifePushTimeline);
                // Forces hurt level 4 on the knife's object, adding the component if needed.
                childTempThrowableWeapon.GetOrAddComponent<OverrideHurtLevel>().Level = 4;

                // Hits are forwarded only when the main player is an
                // AnlingMainCharacterController, always with a damage factor of 0; other
                // controllers get no hit handler.
                if (_mainPlayer is AnlingMainCharacterController controller)
                {
                    _tempWeapon.OnHitTargetEvent += (attackTarget, pos) =>
                    {
                        controller.OnWeaponHitTarget(_tempWeapon as MeleeWeaponBehaviour, attackTarget, pos, 0f);
                    };
                }
            }
        }

        protected override void OnLogic(StateBase<string> state)
        {
            base.OnLogic(state);
            if (_zoomInEffect != null)
            {
                _zoomInEffect.remainTime = 999f;
            }

            // The visibility request goes through a WeaponBehaviour found on the knife's object.
            if (_tempWeapon != null && _tempWeapon.TryGetComponent(out WeaponBehaviour weaponBehaviour))
            {
                weaponBehaviour.RequestVisible();
            }
        }

        protected override void OnStateExit(StateBase<string> state)
        {
            base.OnStateExit(state);
            if (_zoomInEffect != null)
            {
                _zoomInEffect.remainTime = 0;
                _zoomInEffect = null;
            }

            if (_tempWeapon != null)
            {
                // AttackEnd runs before Destroy to pair with the AttackStart from entry.
                _tempWeapon.AttackEnd();
                Destroy(_tempWeapon.gameObject);
                _tempWeapon = null;
            }
        }
    }
}
