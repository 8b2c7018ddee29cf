/*
 * Drives a vertical attribute bar from value and upper-limit updates. It fills an image, prints
 * the value with or without its limit, shows the signed change with an animation chosen by its
 * size, and sets a Low flag on its Animator. An Hp drop tweens the fill and fires a damage
 * trigger. A rising Virus value on the player makes the HUD heart beat. In OnlyLow mode the bar
 * switches itself off whenever the value is above the low threshold, and any running Hp tween is
 * killed on disable.
 */
using DG.Tweening;
using System.Text;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Undying.GameCharacter.Player;
using Undying.Service;

namespace Undying
{
    public class VerticalAttributeView : AttributeViewBase
    {
        public enum ShowModeType
        {
            Always,
            OnlyLow
        }

        public enum ValueModeType
        {
            Value,
            ValueAndUpperLimit
        }

        [SerializeField] private GameObject root;

        [SerializeField] private Animator animator;

        [SerializeField] private RectTransform subBar;

        [SerializeField] private Text valueText;

        /// <summary>
        /// Values at or below this set the Low animator flag and, in OnlyLow mode, keep the bar
        /// shown.
        /// </summary>
        [SerializeField] private float lowThreshold;

        [SerializeField] private Image fillImage;

        [SerializeField] private GameObject upStatusIcon;

        [SerializeField] private GameObject downStatusIcon;

        [SerializeField] private ValueModeType valueMode;

        [SerializeField] private ShowModeType showMode;
        [FormerlySerializedAs("text_valueDiff")] [SerializeField] private Text textValueDiff;

        readonly StringBuilder _valueStringBuilder = new StringBuilder();

        private float _currentShowTargetValue;
        /// <summary>
        /// Last shown integer value. It starts at -1, so the first call always redraws and its diff
        /// is measured from -1 (a first value of 50 shows +51).
        /// </summary>
        private int _valueCache = -1;

        private float _maxHeight;

        private float _maxWidth;
        /// <summary>
        /// Only Hp animates its fill; RegisterTween keeps at most one such tween alive.
        /// </summary>
        private Tween _tweenHp;

        void Awake()
        {
            // Full fill width; subBar widths are fractions of it.
            _maxWidth = fillImage.GetComponent<RectTransform>().sizeDelta.x;

            if (subBar != null)
            {
                subBar.sizeDelta = new Vector2(_maxWidth, _maxHeight);
            }
        }

        void OnDisable()
        {
            KillAllTween();
        }

        void OnEnable()
        {
            RefreshAnimLow();
        }

        /// <summary>
        /// Applies Low again on every physics step and on enable, so the flag is restored once the
        /// Animator runs again.
        /// </summary>
        void FixedUpdate()
        {
            RefreshAnimLow();
        }

        private static readonly int Low = Animator.StringToHash("Low");
        private bool _paraLow;


        public override void SetValue(float value, float upperLimit, bool direct, string type)
        {
            // The value is capped at the limit and rounded up: 37.2 of 100 shows 38 and fills
            // 0.372.
            value = value > upperLimit ? upperLimit : value;

            int valueInt = (int) Mathf.Ceil(value);
            int diffValue = valueInt - _valueCache;

            var fillRatio = 0f;
            if (upperLimit > 0)
            {
                fillRatio = Mathf.Clamp(value / upperLimit, 0, 1);
            }

            // A direct update sets the fill at once, with no damage or heartbeat effects, and
            // always rewrites the text.
            if (direct)
            {
                KillTween(type);
                fillImage.fillAmount = fillRatio;
            }
            else
            {
                switch (type)
                {
                    case "Hp":
                        if (valueInt < _valueCache)
                        {
                            if (subBar != null)
                            {
                                // subBar is sized to the previous value before the fill falls;
                                // e.g. width 100, cached 80, limit 100 gives a width of 80.
                                subBar.sizeDelta = new Vector2(_maxWidth * _valueCache / upperLimit, _maxHeight);
                            }

                            animator.SetTrigger("Damage");
                        }
                        break;
                    case "Virus":
                        if (valueInt > _valueCache && memberType == MemberType.Player)
                        {
                            HUD_RoleUI.Instance.HeartBeat();
                        }
                        break;
                }
            }

            bool assignValue = false;
            // The diff, fill and cache update only when the integer value changes, or on every
            // call while it is zero.
            if (valueInt != _valueCache || valueInt == 0)
            {
                assignValue = true;

                if (textValueDiff)
                {
                    // E.g. 60 to 55 prints -5, a rise prints +n, and an unchanged zero prints +0.
                    // The layer 1 animation is picked by comparing the diff with the config's up
                    // and down limits.
                    textValueDiff.text = diffValue < 0 ? diffValue.ToString() : "+" + diffValue;

                    var config = SingletonData.PlayerConfig;
                    if (diffValue >= config.AttributeDiffUpLimit)
                        animator.Play("AttributeNodeDiffUp", 1);
                    else if (diffValue > 0 && diffValue < config.AttributeDiffUpLimit)
                        animator.Play("AttributeNodeDiffSmallUp", 1);
                    else if (diffValue < 0 && diffValue > config.AttributeDiffDownLimit)
                        animator.Play("AttributeNodeDiffSmallDown", 1);
                    else if (diffValue <= config.AttributeDiffDownLimit)
                        animator.Play("AttributeNodeDiffDown", 1);
                }

                if (type == "Hp")
                {
                    if (valueInt < _valueCache)
                    {
                        // Tweens from the current fill to the new ratio over 0.4 s; a rise, or any
                        // other attribute, sets the fill at once.
                        var doTween = DOTween.To(() => { return fillImage.fillAmount; },
                            (x) => { fillImage.fillAmount = x; }, fillRatio, 0.4f);

                        RegisterTween(type, doTween);
                    }
                    else
                    {
                        KillTween(type);
                        fillImage.fillAmount = fillRatio;
                    }
                }
                else
                {
                    fillImage.fillAmount = fillRatio;
                }

                _valueCache = valueInt;
            }

            if (direct)
            {
                assignValue = true;
            }

            if (assignValue)
            {
                _valueStringBuilder.Clear();
                switch (valueMode)
                {
                    default:
                    case ValueModeType.Value:
                        _valueStringBuilder.Append(valueInt);
                        break;
                    case ValueModeType.ValueAndUpperLimit:
                        _valueStringBuilder.Append(valueInt);
                        _valueStringBuilder.Append("/");
                        _valueStringBuilder.Append(upperLimit);
                        break;
                }

                valueText.text = _valueStringBuilder.ToString();
            }

            // The down icon follows the main player's Temperature (20 or less) outside Survive
            // difficulty, not this bar's value, and this line expects a main player to exist.
            if (CharacterService.GetMainPlayer().GetAttributeValue("Temperature") <= 20 &&
                DifficultyService.GetCurrentDifficulty() != DifficultyType.Survive)
            {
                if (downStatusIcon != null)
                {
                    downStatusIcon.SetActive(true);
                }
            }
            else
            {
                if (downStatusIcon != null)
                {
                    downStatusIcon.SetActive(false);
                }
            }

            // Low is judged on the capped value, not the rounded-up integer.
            this._paraLow = value <= lowThreshold;
            SetLow(this._paraLow);
            RefreshAnimLow();
        }

        void RefreshAnimLow()
        {
            this.animator.SetBool(Low, this._paraLow);
        }


        /// <summary>
        /// The Animator is written only while the object is active. In OnlyLow mode the object and
        /// root are then switched on for low values and off otherwise, so a hidden bar changes only
        /// through SetValue calls.
        /// </summary>
        void SetLow(bool enable)
        {
            if (this.gameObject.activeSelf)
            {
                this.animator.SetBool(Low, enable);
            }

            switch (showMode)
            {
                case ShowModeType.OnlyLow:
                    this.gameObject.SetActive(enable);
                    if (enable)
                    {
                        if (!this.root.activeSelf)
                        {
                            this.root.SetActive(true);
                        }
                    }
                    else
                    {
                        if (this.root.activeSelf)
                        {
                            this.root.SetActive(false);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Replacing the Hp tween kills the old one, so two tweens never write the fill at once.
        /// </summary>
        private void RegisterTween(string type, Tween tween)
        {
            switch (type)
            {
                case "Hp":
                    if (_tweenHp != null)
                    {
                        _tweenHp.Kill();
                    }

                    _tweenHp = tween;
                    break;
            }
        }

        private void KillTween(string type)
        {
            switch (type)
            {
                case "Hp":
                    if (_tweenHp != null)
                    {
                        _tweenHp.Kill();
                        _tweenHp = null;
                    }

                    break;
            }
        }

        private void KillAllTween()
        {
            if (_tweenHp != null)
            {
                _tweenHp.Kill();
                _tweenHp = null;
            }
        }
    }
}
