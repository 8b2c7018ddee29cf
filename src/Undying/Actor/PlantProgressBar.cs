using UnityEngine;
using UnityEngine.UI;

namespace Undying.Actor
{
    /// <summary>
    /// A progress bar over a plot or device: a fill from 0 to 1, an icon, and a second fill
    /// picture it can switch to.
    /// </summary>
    public class PlantProgressBar : MonoBehaviour
    {
        [SerializeField] private Image fillImage;
        [SerializeField] private Image iconImage;
        [SerializeField] private Sprite firstTexture;
        [SerializeField] private Sprite secondTexture;

        public Sprite IconSprite
        {
            get => iconImage != null ? iconImage.sprite : null;
            set
            {
                if (iconImage != null)
                {
                    iconImage.sprite = value;
                }
            }
        }

        /// <summary>
        /// The fill shows progress clamped to 0..1.
        /// </summary>
        public void SetProgress(float progress)
        {
            if (fillImage != null)
            {
                fillImage.fillAmount = Mathf.Clamp01(progress);
            }
        }

        public void SetUseSecondTexture(bool useSecond)
        {
            if (fillImage != null)
            {
                fillImage.sprite = useSecond ? secondTexture : firstTexture;
            }
        }
    }
}
