/*
 * The carousel's push handle, exposed as an interaction target. PushCarouselHandleInteract checks
 * CanAccelerate and calls EnterCooldown after each push. FixedUpdate advances the 3 second
 * cooldown by the fixed time step.
 */
using UnityEngine;
using Undying.Interaction;

namespace Undying
{
    public class RotateCarouselHandleBehaviour : MonoBehaviour, IInteractTarget
    {
        [SerializeField]
        RotateCarouselBehaviour rotateCarousel;

        public bool Available => true;
        
        public float InteractDistance => 10f;
        
        public int Priority => 0;
        
        public string GetDialogTitle()
        {
            return LanguageService.GetTranslation("Handle");
        }
        
        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }
        
        public bool TryCast<T>(out T target) where T : class
        {
            target =  null;
            return false;
        }

        public RotateCarouselBehaviour RotateCarousel => rotateCarousel;
        Cooldown _cooldown = new Cooldown(3f);
        public bool CanAccelerate => _cooldown.IsOver;

        /// <summary>
        /// Advancing in FixedUpdate ties the cooldown to physics steps rather than to rendered
        /// frames.
        /// </summary>
        void FixedUpdate()
        {
            _cooldown.OverTime(Time.fixedDeltaTime);
        }

        public void EnterCooldown()
        {
            _cooldown.EnterCooldown();
        }
    }
}
