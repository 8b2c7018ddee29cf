/*
 * Fades the assigned Text in or out by tweening its colour with DOTween. Alpha is first snapped to
 * the start value, the tint is forced to white, and each tween lasts one second.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class TextFadeEffect : MonoBehaviour
    {
        [SerializeField]
        private Text  text;
        [SerializeField]
        private float duration = 1f;

        public void PlayFadeIn()
        {
            text.color = new Color(1, 1, 1, 0);
            DOTween.To(() => text.color,
                       (x) => text.color = x,
                       new Color(1, 1, 1, 1),
                       1f);
        }

        public void PlayFadeOut()
        {
            text.color = new Color(1, 1, 1, 1);
            DOTween.To(() => text.color,
                       (x) => text.color = x,
                       new Color(1, 1, 1, 0),
                       1f);
        }

    }
}
