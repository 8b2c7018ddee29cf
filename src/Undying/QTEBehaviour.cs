/*
 * Drives two fill Images of a quick-time prompt from 0..1 values: the countdown fills directly,
 * and the QTE progress fills inversely.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Undying.Service;
using Undying.UI;

namespace Undying
{
    public class QTEBehaviour : MonoBehaviour
    {
        //底部volume
        [SerializeField] private Image image_progressInner;
        //顶部cut
        [SerializeField] private Image image_progressOutter;

        public void SetCountDownProgress(float progress)
        {
            image_progressInner.fillAmount = progress;
        }

        public void SetQTEProgress(float progress)
        {
            // Inverted: progress 0.25 leaves 0.75 of the top image filled, and 1 empties it.
            image_progressOutter.fillAmount = 1f-progress;
        }
    }
}
