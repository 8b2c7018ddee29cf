/*
 * Shows the main player's charge progress as an animation-driven gauge: each frame, Update reads
 * ChargeProgress, and SetValue either hides the root at 0 or shows it and freezes AimCriticalAnim
 * at the matching point.
 */
using UnityEngine;
using Undying.GameCharacter.Player;

namespace Undying
{
    public class HUD_AimCritical : HUDBase
    {
        [SerializeField] 
        private Transform root;

        private Animator animator;
        
        protected override void OnAwake()
        {
            root.gameObject.SetActive(false);
            animator = GetComponent<Animator>();
        }

        public void SetValue(float progress)
        {
            if (progress == 0f)
            {
                if (root.gameObject.activeSelf)
                    root.gameObject.SetActive(false);
                return;
            }
            
            if (!root.gameObject.activeSelf)
                root.gameObject.SetActive(true);
            
            // Samples the clip at normalized time progress, then sets speed to 0 so it holds
            // there; 0.5 shows the midpoint frame, and values above 1 keep the last pose.
            if (progress <= 1f)
            {
                animator.speed = 1;
                animator.Play("AimCriticalAnim", 0, progress);
                animator.speed = 0;
            }
        }

        private void Update()
        {
            var player = Service.CharacterService.GetMainPlayer();

            // Without a player, the gauge keeps its last state.
            if (player is null)
            {
                return;
            }

            var progress = player.ChargeProgress;
            SetValue(progress);
        }
    }
}
