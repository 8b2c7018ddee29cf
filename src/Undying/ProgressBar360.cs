using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    /// <summary>
    /// A ring progress bar over something in the world. Progress from 0 to 1 fills the ring;
    /// a negative progress hides it. It can follow a target with an offset.
    /// </summary>
    public class ProgressBar360 : MonoBehaviour
    {
        [SerializeField] private Image ring;
        [SerializeField] private Color failedColor = Color.red;
        [SerializeField] private float failedDestroyDelay = 0.5f;

        private float _progress = -1f;
        private Transform _target;
        private Vector3 _offset;
        private bool _follow;

        public float progress
        {
            get => _progress;
            set
            {
                _progress = value;
                if (ring != null)
                {
                    ring.enabled = value >= 0f;
                    ring.fillAmount = Mathf.Clamp01(value);
                }
            }
        }

        public void SetProgress(float value)
        {
            progress = value;
        }

        /// <summary>
        /// Puts the bar at the target with the offset; with follow set, it keeps following it.
        /// </summary>
        public void SetTarget(Transform target, Vector3 offset, bool follow)
        {
            _target = target;
            _offset = offset;
            _follow = follow;
            if (target != null)
            {
                transform.position = target.position + offset;
            }
        }

        /// <summary>
        /// The ring's size (x, y) and colour.
        /// </summary>
        public void SpecialSetting(Vector4 size, Color color)
        {
            if (ring == null)
            {
                return;
            }

            ring.rectTransform.sizeDelta = new Vector2(size.x, size.y);
            ring.color = color;
        }

        /// <summary>
        /// Shows the failure and then removes the bar.
        /// </summary>
        public void PlayFailedAnimationThenDestroy()
        {
            _follow = false;
            if (ring != null)
            {
                ring.color = failedColor;
            }

            Destroy(gameObject, failedDestroyDelay);
        }

        private void LateUpdate()
        {
            if (_follow && _target != null)
            {
                transform.position = _target.position + _offset;
            }
        }
    }
}
