/*
 * Fades a sprite's alpha toward 1 or 0 at one unit per second. It runs only while registered with
 * a SpriteIconSystem, which calls IconUpdate. Activating an icon enables the renderer and
 * registers it. Deactivating an icon lets the fade-out run, and once alpha reaches 0 the renderer
 * is disabled and the icon unregisters itself.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;

namespace Undying
{
    public interface ISpriteIcon
    {
        void IconUpdate();
    }
    /// <summary>
    /// 精灵图标组件
    /// </summary>
    public class SpriteIcon : MonoBehaviour, ISpriteIcon
    {
        [SerializeField]
        private SpriteIconSystem spriteIconSystem;
        
        [SerializeField]
        private bool activeOnStart;
        
        private bool _active = true;
        
        private SpriteRenderer _spriteRenderer;

        private float _alpha;
        private bool _inProgress;
        private float _targetAlpha;
        
        /// <summary>
        /// The renderer must be fetched before SyncState, which reads it. Alpha starts at 0, so an
        /// icon active on start fades in.
        /// </summary>
        private void Start()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            _active = false;
            SyncState(activeOnStart);
        }
        
        public void IconUpdate()
        {
            if (_inProgress)
            {
                // Arrival is checked before moving, so a fade is declared finished one update
                // after alpha reaches the target. The renderer's colour is still written that
                // update.
                if (Mathf.Approximately(_alpha, _targetAlpha))
                {
                    if (!_active && _spriteRenderer.enabled)
                    {
                        _spriteRenderer.enabled = false;
                        spriteIconSystem.Unregister(this);
                    }

                    _inProgress = false;
                }

                // Example: at alpha 0.4 heading to 0, the fade takes about 0.4 seconds.
                _alpha = Mathf.MoveTowards(_alpha, _targetAlpha, 1f * Time.deltaTime);
                Color c = _spriteRenderer.color;
                c.a = _alpha;
                _spriteRenderer.color = c;
            }
        }

        public void SetActive(bool targetActive)
        {
            // Requests are ignored while the component is disabled, and a repeat of the current
            // state does nothing.
            if (!enabled)
                return;
            
            if (targetActive != _active)
            {
                SyncState(targetActive);
            }
        }

        private void SyncState(bool targetActive)
        {
            _active = targetActive;

            // Enabling happens immediately. When deactivating, the renderer stays enabled unless
            // no fade is running and alpha is already near 0. A half-faded icon therefore finishes
            // its fade-out visibly before IconUpdate disables it.
            if (_spriteRenderer.enabled != _active && (_active || (!_inProgress && Mathf.Approximately(_alpha, 0f))))
            {
                _spriteRenderer.enabled = _active;
            }

            if (_active)
            {
                spriteIconSystem.Register(this);
            }

            _inProgress = true;
            _targetAlpha = targetActive ? 1 : 0;
        }
    }
}
