/*
 * Drives the screen-edge overlays from the main player and the Anling on every physics step. The
 * poison-pool image follows the VenomPoolBuff, the hide-area animator follows sneaking, and the
 * weak and mad animators follow their flags. Without a main player, all player-driven states stay
 * off.
 */
using UnityEngine;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Service;
using Undying.Sound;
using PlayerService = Undying.Service.CharacterService;

namespace Undying
{
    public class HUD_ScreenEdge : HUDBase
    {
        // Animators
        [SerializeField] private Animator _animator_Weak;
        [SerializeField] private Animator _animator_Mad;
        [SerializeField] private UnityEngine.UI.Image _img_posionPool;
        private float targetVolume;

        [Header("SneakHideArea")]
        [SerializeField] private Animator sp_hideArea;
        
        private void FixedUpdate()
        {
            OnFixedUpdate();
        }

        private void OnFixedUpdate()
        {
            var _isPlayerWeak = false;
            var _isCodyMad = false;
            var _isSneak = false;
            var _isPosionBuff = false;
            
            var _player = PlayerService.GetMainPlayer();
            if (_player != null)
            {
                _isSneak = _player.IsSneaking;
                _isPosionBuff = _player.HasBuff(("VenomPoolBuff"));
            }

            // The mad state is only checked while the poison buff is off, so the poison image
            // takes precedence and the mad edge stays off for as long as the buff lasts.
            if (!_isPosionBuff)
            {
                // A null result, or an object that is not an IAnling, leaves the mad state false.
                var _cody = PlayerService.GetAnling() as IAnling;
                if (_cody != null)
                {
                    _isCodyMad = _cody.IsMad;
                }
            }
            

            _isPlayerWeak = PlayerService.GetMainPlayer()?.IsWeak ?? false;

            _img_posionPool.enabled = _isPosionBuff;
            sp_hideArea.SetBool(("TurnOn"), _isSneak);
            _animator_Weak.SetBool(("Weak"), _isPlayerWeak);
            _animator_Mad.SetBool(("Mad"), _isCodyMad);
        }

    }
}
