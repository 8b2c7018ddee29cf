/*
 * Adds group-aware selection, sounds and click throttling to a UI Button. Pointer enter, or
 * pointer down when _clickDownToSelect is set, reports the index given by
 * MouseKeyButtonGroup.SetGroup back to that group. The group then calls OnSelect and OnUnSelect,
 * which fire the Animator triggers and the optional callbacks.
 */
using System.Threading.Tasks;
using Undying.Service;

namespace MiniUI
{
    using Bolt;
    using System;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    [RequireComponent(typeof(Button))]
    public class HorverButton : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler
    {
        private MouseKeyButtonGroup _buttonGroup;
        private int _indexInGroup;
        [SerializeField]
        private Animator _buttonAnimator;
        [SerializeField]
        private GameObject _namedObj;

        private Button _button;
        public Text ButtonTitle;

        [Header("使用按下选择代替悬浮")]
        [SerializeField]
        private bool _clickDownToSelect = false;

        public GameObject NamedObj { get { return _namedObj; } }

        /// <summary>
        /// The Button is fetched lazily, so this property works even before Awake has run.
        /// </summary>
        public Button Button { get { if (_button == null) { _button = GetComponent<Button>(); } return _button; } }

        public System.Action OnSelectedAction;
        public System.Action OnUnSelectedAction;
        public object UserData;
        
        public string GetName()
        {
            if (_namedObj != null)
            {
                return _namedObj.name;
            }
            else
            {
                return gameObject.name;
            }
        }


        void Awake()
        {
            if(_buttonAnimator == null)
            {
                _buttonAnimator = GetComponent<Animator>();
            }
            _button = GetComponent<Button>();
        }
        
        public void ResetOnClickListener()
        {
            _button.onClick.RemoveAllListeners();
            // Replaces the code-added listeners with one that disables the Button component for
            // 500 ms after a click. Persistent listeners set in the inspector are not removed by
            // RemoveAllListeners. This reads _button, so it must be called after Awake.
            _button.onClick.AddListener(async () =>
            {
                _button.enabled = false;
                await Task.Delay(500);
                _button.enabled = true;
            });
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!_clickDownToSelect)
            {
                // Without a group, pointer events only play the sound.
                _buttonGroup?.OnButtonHorvedIn(_indexInGroup);
            }
            SoundService.PlaySFX2D("event:/SFX Sam/UI/Scroll-Hover");
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (_clickDownToSelect)
            {
                _buttonGroup?.OnButtonHorvedIn(_indexInGroup);
            }
            SoundService.PlaySFX2D("event:/SFX Sam/UI/Confirm");
        }

        /// <summary>
        /// Called by the group on add and after an earlier button is removed, which keeps
        /// _indexInGroup equal to the button's list position.
        /// </summary>
        public void SetGroup(MouseKeyButtonGroup group, int index)
        {
            _buttonGroup = group;
            _indexInGroup = index;
        }

        public virtual void OnSelect()
        {
            if (_buttonAnimator != null)
            {
                _buttonAnimator.SetTrigger("Selected");
                // The hover sound plays only when an Animator is present.
                SoundService.PlaySFX2D("event:/SFX Sam/UI/Scroll-Hover");
            }
            OnSelectedAction?.Invoke();
        }

        public virtual void OnUnSelect()
        {
            if (_buttonAnimator != null)
            {
                _buttonAnimator.SetTrigger("Normal");
            }
            OnUnSelectedAction?.Invoke();
        }

        public void OnClick()
        {
            // Invokes the onClick listeners directly, without any pointer click.
            _button.onClick.Invoke();
        }
    }
}
