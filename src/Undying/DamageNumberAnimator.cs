/*
 * Animates a damage-number popup on spawn. It rises one unit while scaling up from zero, fades out
 * once the scale-up ends, and is hidden by a coroutine after a fixed delay.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace Undying
{
    public class DamageNumberAnimator : MonoBehaviour
    {
        [SerializeField] private float animationTime = 1f;
        // Start is called before the first frame update
        void Start()
        {
            var rectTransform = GetComponent<RectTransform>(); 
            var popup = GetComponent<UIPopup>();
            // The rise and the scale-up run at the same time. With animationTime 1, the scale
            // finishes at 0.5 s and the fade then runs from 0.5 s to 1.5 s.
            rectTransform.DOMove(rectTransform.position + new Vector3(0,1f,0), animationTime);
            rectTransform.localScale = Vector3.zero;
            rectTransform.DOScale(new Vector3(1,1,1), 0.5f * animationTime).onComplete += () =>
            {
                var canvasGroup = popup.GetComponent<CanvasGroup>();
                DOTween.To(()=>canvasGroup.alpha, x => canvasGroup.alpha = x, 0 , animationTime);
            };
            
            // The coroutine runs on the popup. The 5 s wait is fixed and does not depend on
            // animationTime, so a long animationTime can be cut short by Hide.
            popup.StartCoroutine(DelayDestroy(popup));
        }

        static IEnumerator DelayDestroy(UIPopup popup)
        {
            yield return new WaitForSeconds(5f);
            popup.Hide();
        }
    }
}
