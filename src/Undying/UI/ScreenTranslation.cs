using System.Threading;
using Cysharp.Threading.Tasks;
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying.UI
{
    /// <summary>
    /// The black screen between scenes: fades in to dark and out again, marking the time of the
    /// translation in its bool variable.
    /// </summary>
    public class ScreenTranslation : MonoBehaviour
    {
        public static ScreenTranslation Instance { get; private set; }

        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private float fadeDuration = 0.5f;
        [SerializeField] private BoolVariable inScreenTranslation;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Turns the screen dark, fading when fade is set; ends once it is dark.
        /// </summary>
        public async UniTask TranslateToDarkAsync(bool fade, CancellationToken token)
        {
            SetInTranslation(true);
            await FadeAsync(1f, fade ? fadeDuration : 0f, token);
        }

        /// <summary>
        /// Fades the dark screen out; ends once the game shows again.
        /// </summary>
        public async UniTask TranslationExitDarkAsync(CancellationToken token)
        {
            await FadeAsync(0f, fadeDuration, token);
            SetInTranslation(false);
        }

        private async UniTask FadeAsync(float targetAlpha, float duration, CancellationToken token)
        {
            if (canvasGroup == null)
            {
                return;
            }

            canvasGroup.blocksRaycasts = true;
            float startAlpha = canvasGroup.alpha;
            float elapsed = 0f;
            while (elapsed < duration)
            {
                token.ThrowIfCancellationRequested();
                elapsed += Time.unscaledDeltaTime;
                canvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, Mathf.Clamp01(elapsed / duration));
                await UniTask.Yield(token);
            }

            canvasGroup.alpha = targetAlpha;
            canvasGroup.blocksRaycasts = targetAlpha > 0f;
        }

        private void SetInTranslation(bool value)
        {
            if (inScreenTranslation != null)
            {
                inScreenTranslation.Value = value;
            }
        }
    }
}
