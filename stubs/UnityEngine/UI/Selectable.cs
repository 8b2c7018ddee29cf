// Stand-in for UnityEngine.UI's selectables: Selectable, Navigation, Button, Toggle, ToggleGroup, Slider, Scrollbar, ScrollRect, InputField, Dropdown.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        [Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
    }

    public class Selectable : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler,
        ISelectHandler, IDeselectHandler, IMoveHandler
    {
        static readonly List<Selectable> all = new List<Selectable>();
        bool interactable_ = true;

        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
        public Graphic targetGraphic { get; set; }

        public Image image
        {
            get => targetGraphic as Image;
            set => targetGraphic = value;
        }

        public bool interactable
        {
            get => interactable_;
            set
            {
                interactable_ = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            all.Add(this);
        }

        protected override void OnDisable()
        {
            all.Remove(this);
            base.OnDisable();
        }

        public virtual bool IsInteractable()
        {
            if (!interactable_) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.interactable) return false;
                }
            }
            return true;
        }

        public virtual void Select()
        {
            if (EventSystem.current != null && !EventSystem.current.alreadySelecting) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public Selectable FindSelectableOnUp() => Find(navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up);
        public Selectable FindSelectableOnDown() => Find(navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down);
        public Selectable FindSelectableOnLeft() => Find(navigation.selectOnLeft, Navigation.Mode.Horizontal, Vector3.left);
        public Selectable FindSelectableOnRight() => Find(navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right);

        // Explicit navigation names the target; otherwise the nearest interactable selectable that lies in that direction.
        Selectable Find(Selectable explicitTarget, Navigation.Mode axis, Vector3 dir)
        {
            var mode = navigation.mode;
            if (mode == Navigation.Mode.Explicit) return explicitTarget;
            if ((mode & axis) == 0) return null;
            // Unity's search starts from the point on this rectangle's edge in that direction and
            // measures to each candidate's rectangle centre; this stub uses transform positions,
            // so sizes and pivots play no part.
            var worldDir = transform.rotation * dir;
            var from = transform.position;
            Selectable best = null;
            var bestScore = float.MaxValue;
            foreach (var s in all)
            {
                if (s == this || s == null || !s.IsInteractable() || s.navigation.mode == Navigation.Mode.None) continue;
                var d = s.transform.position - from;
                var along = Vector3.Dot(worldDir, d);
                if (along <= 0f) continue;
                var score = d.sqrMagnitude / along;
                if (score < bestScore)
                {
                    bestScore = score;
                    best = s;
                }
            }
            return best;
        }

        /// <summary>
        /// These handlers are empty here, while Unity's Selectable tracks highlighted and pressed
        /// states on these events and runs its colour, sprite or animation transition; this stub
        /// has no transitions.
        /// </summary>
        public virtual void OnPointerEnter(PointerEventData eventData)
        {
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            // Unity's Selectable ignores any button but the left one here; this stub selects on
            // any button.
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Up: next = FindSelectableOnUp(); break;
                case MoveDirection.Down: next = FindSelectableOnDown(); break;
                case MoveDirection.Left: next = FindSelectableOnLeft(); break;
                case MoveDirection.Right: next = FindSelectableOnRight(); break;
            }
            if (next != null && next.IsActive())
            {
                eventData.selectedObject = next.gameObject;
            }
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        void Press()
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        bool isOn_;
        ToggleGroup group_;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public ToggleGroup group
        {
            get => group_;
            set
            {
                group_?.UnregisterToggle(this);
                group_ = value;
                group_?.RegisterToggle(this);
                if (isOn_) group_?.NotifyToggleOn(this);
            }
        }

        public bool isOn
        {
            get => isOn_;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        void Set(bool value, bool notify)
        {
            if (isOn_ == value) return;
            // A group keeps one toggle on: the last one on cannot be turned off.
            if (!value && group_ != null && !group_.AnyOtherOn(this)) return;
            isOn_ = value;
            if (value) group_?.NotifyToggleOn(this, notify);
            if (notify) onValueChanged.Invoke(value);
        }

        void Flip()
        {
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) Flip();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Flip();
    }

    /// <summary>
    /// Unity's group has allowSwitchOff, off by default, and applies the keep-one-on rule only
    /// while group and toggle are active; this stub always applies it, with no such switch.
    /// </summary>
    public class ToggleGroup : UIBehaviour
    {
        readonly List<Toggle> toggles = new List<Toggle>();

        public void RegisterToggle(Toggle toggle)
        {
            if (!toggles.Contains(toggle)) toggles.Add(toggle);
        }

        public void UnregisterToggle(Toggle toggle) => toggles.Remove(toggle);
        internal bool AnyOtherOn(Toggle t) => toggles.Any(o => o != t && o.isOn);

        internal void NotifyToggleOn(Toggle on, bool notify = true)
        {
            foreach (var t in toggles.ToArray())
            {
                if (t == on) continue;
                if (notify) t.isOn = false;
                else t.SetIsOnWithoutNotify(false);
            }
        }

        public IEnumerable<Toggle> ActiveToggles() => toggles.Where(t => t.isOn);
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        float value_;
        float min_;
        float max_ = 1f;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        /// <summary>
        /// Unity's Slider moves this rectangle's anchors to show the value; here it is only stored.
        /// </summary>
        public RectTransform fillRect { get; set; }

        public float minValue
        {
            get => min_;
            set
            {
                min_ = value;
                Set(value_, true);
            }
        }

        public float maxValue
        {
            get => max_;
            set
            {
                max_ = value;
                Set(value_, true);
            }
        }

        public virtual float value
        {
            get => value_;
            set => Set(value, true);
        }

        void Set(float input, bool notify)
        {
            var v = Mathf.Clamp(input, Mathf.Min(min_, max_), Mathf.Max(min_, max_));
            if (v == value_) return;
            value_ = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }

        float value_;
        float size_ = 0.2f;

        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();

        public float size
        {
            get => size_;
            set => size_ = Mathf.Clamp01(value);
        }

        public float value
        {
            get => value_;
            set => Set(value, true);
        }

        internal void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool notify)
        {
            var before = value;
            value_ = Mathf.Clamp01(input);
            if (notify && before != value) onValueChanged.Invoke(value);
        }
    }

    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        Scrollbar verticalScrollbar_;

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        public Scrollbar verticalScrollbar
        {
            get => verticalScrollbar_;
            set
            {
                verticalScrollbar_ = value;
                // Unity also takes the listener off the bar being replaced; this stub leaves it.
                value?.onValueChanged.AddListener(v => SetNormalized(v, 1, false));
            }
        }

        RectTransform View => viewport != null ? viewport : (RectTransform)transform;

        // 0 is the content's bottom edge in view, 1 its top edge.
        public float verticalNormalizedPosition
        {
            get => GetNormalized(1);
            set => SetNormalized(value, 1, true);
        }

        Vector2 NormalizedPosition => new Vector2(GetNormalized(0), GetNormalized(1));

        float Hidden(int axis) => content == null ? 0f : content.Size[axis] - View.Size[axis];

        /// <summary>
        /// Unity reads this from the content's and viewport's bounds without clamping, so it passes
        /// 0 or 1 while overscrolling, and gives 0 or 1 by edge when nothing is hidden; here it
        /// comes from anchoredPosition, is clamped, and is 0 when nothing is hidden.
        /// </summary>
        float GetNormalized(int axis)
        {
            var hidden = Hidden(axis);
            if (hidden <= 0f) return 0f;
            var offset = content.anchoredPosition[axis];
            return axis == 0 ? Mathf.Clamp01(-offset / hidden) : Mathf.Clamp01(1f - offset / hidden);
        }

        void SetNormalized(float value, int axis, bool moveBar)
        {
            if (content == null) return;
            var hidden = Mathf.Max(0f, Hidden(axis));
            var pos = content.anchoredPosition;
            pos[axis] = axis == 0 ? -value * hidden : (1f - value) * hidden;
            if (pos == content.anchoredPosition) return;
            content.anchoredPosition = pos;
            if (moveBar && axis == 1) verticalScrollbar_?.SetValueWithoutNotify(value);
            onValueChanged.Invoke(NormalizedPosition);
        }

        // Sizes come from the RectTransforms as they are; nothing is cached to recompute.
        public virtual void CalculateLayoutInputVertical()
        {
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            // Unity moves the content from where the drag began, in the viewport's local space,
            // bounded by the movement type, and tracks velocity; this stub adds each raw screen
            // delta unbounded and leaves velocity alone.
            if (content == null || eventData.button != PointerEventData.InputButton.Left) return;
            var d = eventData.delta;
            var pos = content.anchoredPosition;
            if (horizontal) pos.x += d.x;
            if (vertical) pos.y += d.y;
            content.anchoredPosition = pos;
            onValueChanged.Invoke(NormalizedPosition);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (content == null) return;
            var d = data.scrollDelta;
            var pos = content.anchoredPosition;
            // Unity also multiplies by scrollSensitivity and clamps to the movement type's bounds.
            if (vertical) pos.y -= d.y;
            if (horizontal) pos.x += d.x;
            content.anchoredPosition = pos;
            onValueChanged.Invoke(NormalizedPosition);
        }
    }

    public class InputField : Selectable
    {
        string text_ = "";

        public Graphic placeholder { get; set; }
        public bool isFocused { get; private set; }

        public string text
        {
            get => text_;
            set => text_ = value ?? "";
        }

        public void ActivateInputField()
        {
            // Unity gives the field focus on its next update, so isFocused is still false right
            // after the call; here it turns true at once.
            isFocused = true;
            Select();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            isFocused = false;
            base.OnDeselect(eventData);
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public OptionData(Sprite image)
            {
                this.image = image;
            }

            public OptionData(string text, Sprite image)
            {
                this.text = text;
                this.image = image;
            }

            public string text { get; set; }
            public Sprite image { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        int value_;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public int value
        {
            get => value_;
            set => Set(value, true);
        }

        void Set(int input, bool notify)
        {
            var v = options.Count == 0 ? 0 : Mathf.Clamp(input, 0, options.Count - 1);
            if (v == value_) return;
            value_ = v;
            if (notify) onValueChanged.Invoke(v);
        }

        public void AddOptions(List<OptionData> add) => options.AddRange(add);
        public void AddOptions(List<string> add) => options.AddRange(add.Select(s => new OptionData(s)));
        public void AddOptions(List<Sprite> add) => options.AddRange(add.Select(s => new OptionData(s)));

        public void ClearOptions()
        {
            options.Clear();
            value_ = 0;
        }
    }
}
