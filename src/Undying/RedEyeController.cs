/*
 * Fades every renderer under the object to transparent and then deactivates it. Calling Fade again
 * stops the running fade and starts over from the colours the renderers have at that moment.
 */
using System.Collections;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// The red glow in a mad enemy's eyes. Fade takes its renderers' colour down to transparent
    /// over the fade time and then hides it.
    /// </summary>
    public class RedEyeController : MonoBehaviour
    {
        [SerializeField] private float fadeDuration = 1f;

        private Coroutine _fading;

        public void Fade()
        {
            // StartCoroutine cannot run on an inactive object, so an inactive one is left as it
            // is.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            if (_fading != null)
            {
                StopCoroutine(_fading);
            }
            _fading = StartCoroutine(DoFade());
        }

        private IEnumerator DoFade()
        {
            var renderers = GetComponentsInChildren<Renderer>();
            var startColors = new Color[renderers.Length];
            for (int i = 0; i < renderers.Length; i++)
            {
                // Reading material gives each renderer its own copy, so the fade changes no shared
                // material.
                startColors[i] = renderers[i].material.color;
            }

            float elapsed = 0f;
            while (elapsed < fadeDuration)
            {
                elapsed += Time.deltaTime;
                // With fadeDuration 1, after 0.25 s alpha is 0.75 of the start alpha; a duration
                // of 0 or less skips the loop and hides at once.
                float alpha = 1f - Mathf.Clamp01(elapsed / fadeDuration);
                for (int i = 0; i < renderers.Length; i++)
                {
                    var color = startColors[i];
                    color.a *= alpha;
                    renderers[i].material.color = color;
                }
                yield return null;
            }

            _fading = null;
            gameObject.SetActive(false);
        }
    }
}
