/*
 * A floating mood bubble over the partner character. UIService's pressure-relief and
 * pressure-increase delegates call Show with the matching tip, which plays an animator state,
 * records the transform to follow and restarts a timer. Each Update moves the bubble to that
 * transform's UI-space position and hides it once the elapsed time passes the limit. Hide also
 * runs when the component is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using Undying.GameCharacter;
using Undying.Service;

namespace Undying {
    public class HUD_CodyTip : HUDBase {
        /// <summary>
        /// Holds the most recent instance to run Awake.
        /// </summary>
        public static HUD_CodyTip Instance;
        
        [SerializeField]
        private Image background;
        [SerializeField]
        private Image image;
        [SerializeField]
        private Animator animator;
        private float _delta;
        /// <summary>
        /// Overwritten by every Show call, so the serialized value only matters before the first
        /// call.
        /// </summary>
        [SerializeField]
        private float maxTime = 1f;
        private bool _show = false;

        private Transform _trackTarget;

        public bool IsShowing => _show;
        
        void Awake() {
            Instance = this;
            RegisterServiceImpl();
            // Both images start hidden, so nothing shows until Show runs.
            SetEnable(false);
        }

        void OnDestroy()
        {
            UIService.ShowPressureReliefBubbleImpl = null;
            UIService.ShowPressureIncreaseBubbleImpl = null;
        }

        private void RegisterServiceImpl()
        {
            UIService.ShowPressureReliefBubbleImpl = ShowPressureReliefBubble;
            UIService.ShowPressureIncreaseBubbleImpl = ShowPressureIncreaseBubble;
        }

        private void ShowPressureReliefBubble()
        {
            var partner = CharacterService.GetPartnerPlayer();
            if (partner == null) return;
            Show(CodyTip.PressureDown,partner.GetTransform());
        }

        private void ShowPressureIncreaseBubble()
        {
            var partner = CharacterService.GetPartnerPlayer();
            if (partner == null) return;
            Show(CodyTip.PressureUp,partner.GetTransform());
        }

        void OnDisable() {
            Hide();
        }

        void SetEnable(bool enable) {
            background.enabled = enable;
            image.enabled = enable;
            
        }

        /// <summary>
        /// A negative time, which is the default, means UIService's default bubble duration is
        /// used. A LearnSkill tip returns at once and leaves any current bubble as it is.
        /// </summary>
        public void Show(CodyTip tip,Transform target,float time = -1) {
            if (tip == CodyTip.LearnSkill) {
                return;
            }

            _trackTarget = target;
            
            switch (tip) {
                case CodyTip.PressureDown:
                    animator.Play("HUDanim_CodyGoodMood");
                    break;
                case CodyTip.PressureUp:
                    animator.Play("HUDanim_CodyBadMood");
                    break;
                 case CodyTip.LearnSkill:
                    animator.Play("HUDanim_CodyLearnSkill");
                    break;
                case CodyTip.TouchHead:
                    animator.Play("HUDanim_CodyTouchHead");
                    break;
            }

            // Resetting the timer means a new Show during an active bubble extends it to the new
            // duration.
            _delta = 0;
            var showTime = time;
            if (showTime < 0) {
                showTime = UIService.GetCodyTipBubbleDefaultTime;
            }
            maxTime = showTime;
            _show = true;
            // The bubble is placed before its images are enabled, so it does not appear at its old
            // position.
            updatePos();
            SetEnable(true);
        }


        void updatePos() {
            // With no target, the bubble stays where it was.
            if (_trackTarget == null) return;
            var pos = _trackTarget.transform.position;
            //转换为UI空间坐标
            this.transform.localPosition = UIService.WorldToUIPoint(pos);
        }
        
        void Update() {
            if (!_show) {
                return;
            }
            // The check comes before the increment, so the bubble lasts until the first frame
            // after the elapsed time has already exceeded maxTime.
            if (_delta > maxTime) {
                Hide();
            }
            _delta += Time.deltaTime;
            updatePos();
        }

        private void Hide() {
            _delta = 0;
            _show = false;
            SetEnable(false);
            // The animator is reset to the "none" state only while its object is active in the
            // hierarchy.
            if (animator.gameObject.activeInHierarchy) {
                animator.Play("none");
            }
        }
    }
}
