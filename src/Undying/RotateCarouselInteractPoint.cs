/*
 * The carousel's boarding point, exposed as an interaction target. It provides the carousel and
 * the prompt term that CarouselInteract translates.
 */
using UnityEngine;
using Undying.Interaction;

namespace Undying
{
    public class RotateCarouselInteractPoint : MonoBehaviour, IInteractTarget
    {
        [SerializeField]
        RotateCarouselBehaviour rotateCarousel;
        [SerializeField]
        string titleTerm = "控制面板";
        [SerializeField]
        string getInInteractTerm = "让Cody坐上旋转木马";

        /// <summary>
        /// Unavailable while the carousel runs, which matches the check CarouselInteract makes
        /// before offering to board.
        /// </summary>
        public bool Available => !rotateCarousel.Running;
        
        public float InteractDistance => 10f;
        
        public int Priority => 0;
        
        public string GetDialogTitle()
        {
            return LanguageService.GetTranslation(titleTerm);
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
        public string GetInInteractTerm => getInInteractTerm;
    }
}
