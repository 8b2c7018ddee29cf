/*
 * Base tip card for the HUD. It runs animator-driven show and close sequences, reports pointer
 * hover to InputService and forwards button clicks to the overridable OnClick. Each timed sequence
 * runs as a coroutine whose handle is stored in a field and cleared when it ends, so the Is*
 * properties show whether one is running. The center sequence hides the card briefly, shows it at
 * the center anchor, holds it, flies it along a curve into the HUD map icon while shrinking it,
 * then eases it back to its slot. Subclasses supply RefreshDescriptionText and OnClick and use the
 * text helpers on descriptionText.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using Undying.Service;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Undying
{
    public class TipItemBase : MonoBehaviour, IPointerExitHandler, IEventSystemHandler, IPointerEnterHandler
    {
        [SerializeField]
        private float stayTime = 2f;

        [SerializeField]
        private float moveTime = 2f;

        private float attackTime = 2f;

        [SerializeField]
        protected Text titleText;

        [SerializeField]
        protected Text descriptionText;

        [SerializeField]
        protected Text CounterText;

        [SerializeField]
        protected Text CountDownText;

        [SerializeField]
        protected Animator _animator;

        [SerializeField]
        private bool isCenterTip;

        [SerializeField]
        private CanvasGroup canvasGroup;

        [SerializeField]
        private RectTransform root;

        [SerializeField]
        private Transform centerRoot;

        [SerializeField]
        private Button button;

        private Coroutine _closeCoroutine;

        private Coroutine _closeImmediatelyCoroutine;

        private Coroutine _centerStartCoroutine;

        private Coroutine _startFromMapCoroutine;

        private Coroutine _showFlyDoneCoroutine;

        private float ticker;

        public bool CanClick { get; private set; }

        public void OnPointerEnter(PointerEventData data)
        {
            Undying.Service.InputService.SetMouseHoverHud(true);
        }

        public void OnPointerExit(PointerEventData data)
        {
            Undying.Service.InputService.SetMouseHoverHud(false);
        }

        protected virtual void Awake()
        {
            // The button must be assigned in the inspector. Because OnClick is virtual, subclass
            // overrides receive the clicks.
            button.onClick.AddListener(OnClick);
        }

        public bool IsClosing => _closeCoroutine != null;

        public bool IsImmediatelyClosing => _closeImmediatelyCoroutine != null;

        public bool IsStartingFromMap => _startFromMapCoroutine != null;

        public bool IsCenterStarting => _centerStartCoroutine != null;

        private bool ShowFlyDoneCoroutine => _showFlyDoneCoroutine != null;

        /// <summary>
        /// Unity stops a behaviour's coroutines when its GameObject is deactivated, so the handles
        /// are cleared here to keep the Is* flags from staying true. The hover flag is also
        /// released in case the pointer was over the card.
        /// </summary>
        private void OnDisable()
        {
            if (IsClosing)
            {
                _closeCoroutine = null;
            }
            if (IsImmediatelyClosing)
            {
                _closeImmediatelyCoroutine = null;
            }
            if (IsCenterStarting)
            {
                _centerStartCoroutine = null;
            }
            if (IsStartingFromMap)
            {
                _startFromMapCoroutine = null;
            }
            if (ShowFlyDoneCoroutine)
            {
                _showFlyDoneCoroutine = null;
            }
            Undying.Service.InputService.SetMouseHoverHud(false);
        }

        /// <summary>
        /// Close, CloseFail and CloseQuickly all store their handle in _closeCoroutine, so
        /// IsClosing is true during any of them.
        /// </summary>
        public void Close(System.Action callback)
        {
            _closeCoroutine = StartCoroutine(Closing(callback));
        }

        private IEnumerator Closing(System.Action callback)
        {
            _animator.Play("HUDanim_MissionTip_EndMission", 0, 0f);
            // The callback runs after a fixed 6 seconds, set in code and not read from the clip's
            // length.
            yield return new WaitForSeconds(6f);
            callback?.Invoke();
            _closeCoroutine = null;
        }

        public void CloseFail(System.Action callback)
        {
            _closeCoroutine = StartCoroutine(ClosingFail(callback));
        }

        private IEnumerator ClosingFail(System.Action callback)
        {
            _animator.Play("HUDanim_MissionTip_MissionFailed", 0, 0f);
            yield return new WaitForSeconds(6f);
            callback?.Invoke();
            _closeCoroutine = null;
        }

        public void CloseQuickly(System.Action callback)
        {
            _closeCoroutine = StartCoroutine(ClosingQuickly(callback));
        }

        private IEnumerator ClosingQuickly(System.Action callback)
        {
            _animator.Play("HUDanim_MissionTip_EndMission", 0, 0f);
            yield return new WaitForSeconds(2f);
            callback?.Invoke();
            _closeCoroutine = null;
        }

        public void CloseImmediately(System.Action callback)
        {
            _closeImmediatelyCoroutine = StartCoroutine(ClosingImmediately(callback));
        }

        private IEnumerator ClosingImmediately(System.Action callback)
        {
            _animator.Play("HUDanim_MissionTip_FastClose", 0, 0f);
            yield return new WaitForSeconds(0.8f);
            callback?.Invoke();
            _closeImmediatelyCoroutine = null;
        }

        protected virtual void RefreshDescriptionText()
        {
        }

        protected void RemoveColorRichText()
        {
            // Removes every tag, not only color tags. For example "<b>Go</b>" becomes "Go".
            Regex regex = new Regex("<[^>]*>");
            string value = descriptionText.text;
            if (regex.IsMatch(value))
            {
                value = regex.Replace(value, string.Empty);
            }
            descriptionText.text = value;
        }

        protected void ShowRemainder()
        {
            Regex regex = new Regex("<Remainder>");
            string value = descriptionText.text;
            if (regex.IsMatch(value))
            {
                // The token is replaced with 60 minus the current day; on day 45 every <Remainder>
                // becomes "15".
                int daysLeft = 60 - TimeService.GetCurrentDay();
                value = regex.Replace(value, daysLeft.ToString());
            }
            descriptionText.text = value;
        }

        protected virtual void OnClick()
        {
        }

        public void PlayCenterClose()
        {
            base.gameObject.SetActive(value: true);
            descriptionText.text = "";
            _animator.Play("HUDanim_MissionTip_EndMission_Title", 0, 0f);
            CanClick = false;
        }

        public void StartCenter()
        {
            _centerStartCoroutine = StartCoroutine(CenterStart());
        }

        private IEnumerator CenterStart()
        {
            // The card stays invisible for one frame and then about 0.3 seconds before it shows at
            // the center. CanClick turns on after that first frame.
            canvasGroup.alpha = 0f;
            yield return null;
            CanClick = true;
            float t = 0f;
            while (t < 0.3f)
            {
                t += Time.deltaTime;
                yield return null;
            }
            root.localPosition = centerRoot.localPosition;
            canvasGroup.alpha = 1f;
            _animator.Play("HUDanim_MissionTip_StartMission_Title", 0, 0f);
            t = 0f;
            while (t < stayTime)
            {
                t += Time.deltaTime;
                yield return null;
            }
            t = 0f;
            _ = root.position;
            while (t < moveTime)
            {
                t += Time.deltaTime;
                // The last call inside the loop has t at or past moveTime. MissionTipFlyIn clamps
                // that to exactly 1, which starts the landing step.
                MissionTipFlyIn(t / moveTime);
                yield return null;
            }
            _animator.Play("HUDanim_MissionTip_StartMission", 0, 0f);
            _centerStartCoroutine = null;
        }

        private void MissionTipFlyIn(float progress)
        {
            // The card's current position is the start point on every frame, so the curve is
            // worked out again from wherever the card now is.
            Vector3 position = root.position;
            Vector3 iconPosition = HUD_MenuV2.Instance.GetMapIconTransform().position;
            // The control point sits at the icon's x and the card's y, which bends the path
            // sideways first and then toward the icon.
            Vector2 controlPoint = new Vector2(iconPosition.x, position.y);
            progress = Mathf.Clamp(progress, 0f, 1f);
            Vector2 bezierCurvePoint = HUD_MenuV2.GetBezierCurvePoint(position, controlPoint, iconPosition, progress);
            root.position = bezierCurvePoint;
            // The scale shrinks as (1 - p)², for example 0.25 at p = 0.5 and 0 on arrival.
            float scale = Mathf.Pow(1f - progress, 2f);
            root.localScale = new Vector3(scale, scale, 1f);
            // The coroutine check stops FlyDone from starting twice if progress reaches 1 on more
            // than one call.
            if (progress == 1f && !ShowFlyDoneCoroutine)
            {
                ShowFlyDone();
            }
        }

        private void ShowFlyDone()
        {
            _showFlyDoneCoroutine = StartCoroutine(FlyDone());
        }

        private IEnumerator FlyDone()
        {
            // Scale goes back to 1 because the fly-in shrank the card to zero.
            root.localScale = Vector3.one;
            HUD_MenuV2.Instance.GetMapIconTransform().GetComponent<Animator>().Play("HUDAnim_Menu_MapOpen", 0, 0f);
            float t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime;
                // Each frame moves the card from where it is toward its slot, which gives an
                // ease-out. The loop lasts about one second whatever moveTime is.
                root.localPosition = Vector3.Lerp(root.localPosition, Vector3.zero, t / moveTime);
                yield return null;
            }
            // After landing, the HUD menu is marked dirty.
            HUD_MenuV2.Instance.SetDirty(isDirty: true);
            _showFlyDoneCoroutine = null;
        }

        public void StartFromMapCoroution()
        {
            _startFromMapCoroutine = StartCoroutine(FlyFromMap());
        }

        private IEnumerator FlyFromMap()
        {
            _animator.Play("HUDanim_MissionTip_DefaultOn", 0, 0f);
            // The card starts at the map icon's world position and eases back to its local origin,
            // the reverse of the fly-in.
            root.position = HUD_MenuV2.Instance.GetMapIconTransform().position;
            HUD_MenuV2.Instance.GetMapIconTransform().GetComponent<Animator>().Play("HUDAnim_Menu_MapOpen", 0, 0f);
            float t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime;
                root.localPosition = Vector3.Lerp(root.localPosition, Vector3.zero, t / moveTime);
                yield return null;
            }
            _startFromMapCoroutine = null;
        }

        /// <summary>
        /// Skips the coroutines and puts the card straight into its resting position, scale and
        /// default animation state.
        /// </summary>
        public void ShowImmediately()
        {
            root.localPosition = Vector3.zero;
            root.localScale = Vector3.one;
            _animator.Play("HUDanim_MissionTip_DefaultOn");
        }

        public virtual void AwakeStart()
        {
            CanClick = true;
            base.gameObject.SetActive(value: true);
            _animator.Play("HUDanim_MissionTip_StartMission", 0, 0f);
        }
    }
}
