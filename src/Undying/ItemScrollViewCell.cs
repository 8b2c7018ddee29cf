using FancyScrollView;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    /// <summary>
    /// Cell.
    /// </summary>
    public class ItemScrollViewCell : FancyScrollViewCell<ScrollItemData, ItemScrollContext>
    {
        /// <summary>
        /// Animator that plays the scroll animation.
        /// </summary>
        [SerializeField] Animator animator = default;
        [SerializeField] Text name = default;
        [SerializeField] Image icon = default;
        [SerializeField] Text count = default;
        /// <summary>
        /// Canvas group that controls the transparency of the frame.
        /// </summary>
        [SerializeField] CanvasGroup selectFrame = default;

        /// <summary>
        /// Normalised animation time from 0 to 1, moved toward targetPosition each frame.
        /// </summary>
        public float currentPosition = 0.2f;

        /// <summary>
        /// Animation target position.
        /// </summary>
        float targetPosition;

        /// <summary>
        /// Animation state points.
        /// </summary>
        public static readonly int Scroll = Animator.StringToHash("scroll");

        /// <summary>
        /// Updates the state of the component.
        /// </summary>
        void Update()
        {
            // Move towards the target with smoothing
            var position = Mathf.Lerp(currentPosition, targetPosition, Time.unscaledDeltaTime * 10);
            // Animate position with the animator playback method
            animator.Play(Scroll, -1, position);
            // Limit the center distance of loop scroll
            var fadeRange = 0.05f;
            // The frame is fully visible at position 0.5 and fades to 0 by 0.05 away: at 0.525,
            // centerDistance is 0.025 and alpha is 0.5.
            var centerDistance = Mathf.Abs(0.5f - position);
            centerDistance = Mathf.Clamp(centerDistance, 0, fadeRange);
            // Controls the transparency of the frame completely transparent at the top and bottom positions
            selectFrame.alpha = (fadeRange - centerDistance) / fadeRange;
            // Obtain the current position
            currentPosition = position;
        }

        /// <summary>
        /// Updates the content.
        /// </summary>
        /// <param name="itemData">Item data.</param>
        public override void UpdateContent(ScrollItemData itemData)
        {
            name.text = itemData.name;
            icon.sprite = itemData.icon;
            count.text = itemData.count;
        }

        /// <summary>
        /// Updates the position.
        /// </summary>
        /// <param name="position">Position.</param>
        public override void UpdatePosition(float position)
        {
            // Only stores the target; Update eases toward it, so cells glide instead of jumping.
            targetPosition = position;
        }

        /// <summary>
        /// Flash position.
        /// </summary>
        /// <param name="position">Position.</param>
        public override void Flash(float position)
        {
            // Sets both the stored and the played position so the next Update does not ease from
            // an old value.
            currentPosition = position;
            animator.Play(Scroll, -1, position);
        }
    }
}
