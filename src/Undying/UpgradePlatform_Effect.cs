/*
 * Plays the upgrade state on the main animator and on every sub animator. When
 * AnimEvent_UpgradeEnd is called, it spawns the configured success effect at FX_Pos.
 */
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class UpgradePlatform_Effect : MonoBehaviour
    {

        [SerializeField] Transform FX_Pos;
        [SerializeField] string FXid = "VFX_Gameplay_BuildingUpgradeSuccessv2";
        [SerializeField] Animator _animator_main;
        [SerializeField] Animator[] _animator_sub;
        
        public void StartUpgradeAnimation()
        {
            _animator_main.Play("EntityAnim_UpgradePlatform");

            for (int i = 0; i < _animator_sub.Length; i++)
            {
                _animator_sub[i].Play("EntityAnim_UpgradePlatform_Sub");
            }
        }

        public void AnimEvent_UpgradeEnd()
        {
            FXService.CreateAnyFX(FXid, FX_Pos.position);
        }
    }
}
