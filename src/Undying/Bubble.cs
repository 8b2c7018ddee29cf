/*
 * Stores the settings for one floating UI bubble: its icon, an Auto or Manual disappearance mode,
 * a life value, a transform to follow and a world-space offset. Callers push values in through the
 * Set methods and read them back through the read-only properties; the class itself does no
 * tracking or timing.
 */
using SF;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class Bubble : MonoBehaviour
    {
        public enum DisapperControlType
        {
            Auto,
            Manual
        }

        [SerializeField]
        private Image iconImg;

        private DisapperControlType disapperType;
        private float life;

        private Transform trackTarget;

        public DisapperControlType DisapperType => disapperType;

        public RectTransform RectTransform { get; private set; }

        public Transform TrackTarget => trackTarget;

        public Vector3 WorldOffset => worldOffset;

        private Vector3 worldOffset;

        private void Awake()
        {
            // Cached only here, so RectTransform is null if it is read before Awake runs.
            RectTransform = GetComponent<RectTransform>();
        }

        public void SetLife(float value)
        {
            life = value;
        }
        public void SetDisapperType(DisapperControlType disapperType)
        {
            this.disapperType = disapperType;
        }

        public void SetIcon(Sprite sprite)
        {
            // Returns early for the same sprite, so the image is resized to the sprite's native
            // size only when the sprite actually changes.
            if (iconImg.sprite == sprite) return;
            iconImg.sprite = sprite;
            iconImg.SetNativeSize();
        }
        public void SetTrackTarget(Transform target)
        {
            trackTarget = target;
        }

        public void SetWorldOffset(Vector3 offset)
        {
            worldOffset = offset;
        }
    }
}
